/*
 * Timing stats for one player; derived values estimate how old that player's last received state
 * is.
 */
using UnityEngine;

public class PlayerNetworkInfo
{
    public int Ping;
    public uint LastReceivedFrame;
    public uint LocalEstimatedFrame;
    public float Latency;
    public float AvgLatency;
    public float TimeAccum;

    /// <summary>
    /// Local frames elapsed since the last received frame; the uint difference is cast to int.
    /// </summary>
    public int LatencyDeltaFrames => (int)(LocalEstimatedFrame - LastReceivedFrame);

    public int EstimatedLastPacketAgeInFrames => Mathf.RoundToInt(AvgLatency / Time.fixedUnscaledDeltaTime) + LatencyDeltaFrames;
    /// <summary>
    /// E.g. AvgLatency 0.06 plus 2 frames × 0.02 s gives 0.1 s.
    /// </summary>
    public float EstimatedLastPacketAge => AvgLatency + LatencyDeltaFrames * Time.fixedUnscaledDeltaTime;
}
