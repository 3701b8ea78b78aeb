/*
 * Keeps the per-match player table keyed by player id. It raises callbacks when a player is set,
 * removed or rescored. The count, ranking and local-player helpers are all computed from that
 * table on demand.
 */
using LiteNetLib.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MatchInfo
{

    public delegate void MatchPlayerDelegate(MatchPlayerInfo player);
    public delegate void MatchDelegate();

    /// <summary>
    /// Raised by SetPlayer for both new and replaced entries.
    /// </summary>
    public MatchPlayerDelegate OnPlayerUpdated;
    public MatchPlayerDelegate OnScoreUpdated;
    public MatchDelegate OnPlayerLeft;

    Dictionary<byte, MatchPlayerInfo> players = new Dictionary<byte, MatchPlayerInfo>();

    public float SessionLength;

    public int PlayerCount { get { return players.Count; } }

    /// <summary>
    /// Re-sorted on each enumeration, so it always reflects current scores.
    /// </summary>
    public IOrderedEnumerable<MatchPlayerInfo> PlayersByScore { get { return players.Values.OrderByDescending(x => x.score); } }

    public int HumanPlayerCount { get {
            int num = 0;

            foreach (MatchPlayerInfo info in players.Values) {
                if (info.controller == MatchPlayerInfo.ControllerType.Player) {
                    num++;
                }
            }

            return num;
        } }

    public int BotPlayerCount {
        get {
            int num = 0;

            foreach (MatchPlayerInfo info in players.Values) {
                if (info.controller == MatchPlayerInfo.ControllerType.Bot) {
                    num++;
                }
            }

            return num;
        }
    }

    public void SetPlayer(MatchPlayerInfo player) {
        // An existing id is overwritten with the new object, not merged.
        if (players.ContainsKey(player.playerId)) {
            players[player.playerId] = player;
        }
        else {
            players.Add(player.playerId, player);
        }

        if(OnPlayerUpdated != null) {
            OnPlayerUpdated(player);
        }
    }

    public void RemovePlayer(byte playerId) {
        // Removing an unknown id does nothing and raises no callback.
        if(players.ContainsKey(playerId)) {
            players.Remove(playerId);

            if(OnPlayerLeft != null) {
                OnPlayerLeft();
            }
        }
    }

    /// <summary>
    /// Unknown ids are ignored, and no score callback fires for them.
    /// </summary>
    public void AddPlayerScore(byte playerId, int score) {
        MatchPlayerInfo player = GetPlayer(playerId);

        if(player != null) {
            player.score += score;

            if(OnScoreUpdated != null) {
                OnScoreUpdated(player);
            }
        }
    }

    /// <summary>
    /// Works on the given object even if it is not in the table.
    /// </summary>
    public void SetPlayerScore(MatchPlayerInfo player, int score) {
        if (player != null) {
            player.score = score;

            if (OnScoreUpdated != null) {
                OnScoreUpdated(player);
            }
        }
    }

    /// <summary>
    /// Returns player's info. May be null!
    /// </summary>
    public MatchPlayerInfo GetPlayer(byte playerId) {
        MatchPlayerInfo player = null;

        if(players.TryGetValue(playerId, out player)) {
            return player;
        }

        return null;
    }

    /// <summary>
    /// The rank is 1-based by descending score: with scores 50, 30 and 10, the player with 30 is at
    /// position 2. An unknown id returns the player count plus 1.
    /// </summary>
    public int GetPlayerPosition(byte playerId) {
        int index = 1;

        foreach(MatchPlayerInfo player in PlayersByScore) {
            if (player.playerId == playerId) {
                return index;
            }
            index++;
        }

        return index;
    }

    public MatchPlayerInfo LocalPlayer {
        get {
            return GetPlayer(Network.playerId);
        }
        // The entry is stored under the value's own playerId, not under Network.playerId.
        set {
            SetPlayer(value);
        }
    }
}
