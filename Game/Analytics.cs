/*
 * Each game event is turned into a dictionary of named values and handed to LogEvent, which makes
 * one Debug.Log line from it. Callers reach the methods through Instance, which is created on
 * first use. The event methods other than LogCustomSingletonEvent each fix their own event name
 * and keys, so a new event needs a method that sets both.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Game events for the analytics service. The service is not reachable from here, so each event is
/// written to the log as one line with its values.
/// </summary>
public class Analytics
{
    /// <summary>
    /// Created on the first read of Instance and kept from then on; nothing here resets it.
    /// </summary>
    private static Analytics instance;

    public static Analytics Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Analytics();
            }

            return instance;
        }
    }

    public void ScreenVisit(string screenName, Dictionary<string, object> parameters = null)
    {
        var values = new Dictionary<string, object> { { "screen", screenName } };

        if (parameters != null)
        {
            foreach (var entry in parameters)
            {
                // A caller's entry with the key "screen" replaces screenName, because the indexer
                // overwrites where Add would throw.
                values[entry.Key] = entry.Value;
            }
        }

        LogEvent("screen_visit", values);
    }

    public void PlayerRankUp(int rank)
    {
        LogEvent("rank_up", new Dictionary<string, object> { { "rank", rank } });
    }

    public void PlayerLevelUp(int level)
    {
        LogEvent("level_up", new Dictionary<string, object> { { "level", level } });
    }

    public void LevelStarted(string levelName, int playerCount)
    {
        LogEvent("level_started", new Dictionary<string, object>
        {
            { "level", levelName },
            { "players", playerCount }
        });
    }

    public void LevelQuit(string levelName, string reason, int playerCount, int humanPlayerCount, string vehicleName, int playerLevel, int ping)
    {
        LogEvent("level_quit", new Dictionary<string, object>
        {
            { "level", levelName },
            { "reason", reason },
            { "players", playerCount },
            { "humans", humanPlayerCount },
            { "vehicle", vehicleName },
            { "player_level", playerLevel },
            { "ping", ping }
        });
    }

    public void LevelCompleted(string levelName, int playerCount, int humanPlayerCount, string vehicleName, int playerLevel, int ping, int position, int score)
    {
        LogEvent("level_completed", new Dictionary<string, object>
        {
            { "level", levelName },
            { "players", playerCount },
            { "humans", humanPlayerCount },
            { "vehicle", vehicleName },
            { "player_level", playerLevel },
            { "ping", ping },
            { "position", position },
            { "score", score }
        });
    }

    /// <summary>
    /// An event that carries no values of its own beyond the optional parameters.
    /// </summary>
    public void LogCustomSingletonEvent(string eventName, Dictionary<string, object> parameters = null)
    {
        LogEvent(eventName, parameters);
    }

    public void LogEvent(string eventName, Dictionary<string, object> values)
    {
        string text = "Analytics: " + eventName;

        // With null values only the prefix and the event name are logged. This is what
        // LogCustomSingletonEvent writes when it gets no parameters.
        if (values != null)
        {
            // For example, PlayerRankUp(3) logs "Analytics: rank_up rank=3". A null value prints
            // as nothing after its "=", because concatenation treats null as empty.
            text += " " + string.Join(", ", values.Select(x => x.Key + "=" + x.Value));
        }

        Debug.Log(text);
    }
}
