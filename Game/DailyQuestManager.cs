/*
 * Keeps a game clock made of Network.Time plus a stored offset, and from it works out the next
 * daily quest refresh at 06:00 local time the next day. Setting DateNow stores only the difference
 * from network time, so later reads keep advancing with network time. Pretty formats a TimeSpan as
 * a countdown.
 */
using Finger.Profile;
using System;
using TMPro;
using UnityEngine;

[Serializable]
public class DailyQuest
{
    public const int QUEST_MAX = 3;

    private static TimeSpan timeDifference;

    public static DateTime NextRefreshDate
    {
        get
        {
            // Always 06:00 of the following day, even before 06:00: at 03:00 the refresh is 27
            // hours away.
            return new DateTime(DateNow.Year, DateNow.Month, DateNow.Day, 6, 0, 0)
                + TimeSpan.FromDays(1);
        }
    }

    public static TimeSpan TimeToRefresh
    {
        get
        {
            return NextRefreshDate - DateNow;
        }
    }

    public static DateTime DateNow
    {
        get
        {
            // The offset starts at zero, so until something sets DateNow this is just network time
            // in local time.
            return UnixTimeStampToDateTime(Network.Time) + timeDifference;
        }
        set
        {
            timeDifference = value - UnixTimeStampToDateTime(Network.Time);
        }
    }

    public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
    {
        // Unix timestamp is seconds past epoch
        System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        // Converting to local time makes day boundaries and the refresh hour follow the device
        // time zone.
        dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
        return dtDateTime;
    }
}

public static class TimeSpanExtension
{
    /// <summary>
    /// Days and hours appear only when they are nonzero or a larger unit is shown. Minutes and
    /// seconds always appear, each padded to two digits: 1 day 2 hours 3 minutes 4 seconds gives
    /// "01d 02h 03m 04s", and 5 minutes 7 seconds gives "05m 07s".
    /// </summary>
    public static string Pretty(this TimeSpan span)
    {
        string res = "";
        if (span.Days > 0)
        {
            if (span.Days >= 10)
            {
                res += span.Days.ToString();
            }
            else
            {
                res = res + "0" + span.Days.ToString();
            }
            res += "d ";
        }

        if (span.Hours > 0 || span.Days > 0)
        {
            if (span.Hours >= 10)
            {
                res += span.Hours.ToString();
            }
            else
            {
                res = res + "0" + span.Hours.ToString();
            }
            res += "h ";
        }

        if (span.Minutes >= 10)
        {
            res += span.Minutes.ToString();
        }
        else
        {
            res = res + "0" + span.Minutes.ToString();
        }
        res += "m ";

        if (span.Seconds >= 10)
        {
            res += span.Seconds.ToString();
        }
        else
        {
            res = res + "0" + span.Seconds.ToString();
        }
        res += "s";

        return res;
    }
}
