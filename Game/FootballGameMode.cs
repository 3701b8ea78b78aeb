/*
 * Runs a two-team football match on top of GameModeBase. Goals and own goals are kept per player
 * id and shown as a team score, a timer, a kickoff countdown and a leaderboard. Each client
 * serializes only its own stats, and Deserialize stores what each sender reports. The ball calls
 * AddGoal on the client that owns it; AddGoal resets the local car and starts a countdown, which
 * Update ends by releasing the car. SessionReady stops the match, removes the local car and
 * reopens the lobby for a scene reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LiteNetLib.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.Cameras;


public class FootballGameMode : GameModeBase
{
    public static FootballGameMode Instance { get; set; }

    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI messageText;
    public TextMeshProUGUI resultText;
    public TextMeshProUGUI timerText;
    public TextMeshProUGUI countdownText;

    public TagIndicator tagIndicator;
    public GameObject tagObject;
    public GameObject playerPrefab;
    public GameObject lobbyRoot;
    public GameObject leaderboard;
    public GameObject leaderboardItem;
    public GameObject okButton;
    
    /// <summary>
    /// One row of per-player state; leaderboardItem is the lobby UI entry created along with it.
    /// </summary>
    private class PlayerStats
    {
        public byte playerId;
        public int goals;
        public int ownGoals;
        public string name;
        public GameObject leaderboardItem;
    }

    bool sessionActive = true;
    int sessionEndTime = 0;
    int roundStartTime = 0;
    Vector3 messageScale;

    Dictionary<byte, PlayerStats> playerStats = new Dictionary<byte, PlayerStats>();

    PlayerStats LocalPlayerStats
    {
        get
        {
            return GetPlayerStats(Network.playerId);
        }
    }

    /// <summary>
    /// Creates the entry and its leaderboard item on the first request for any id. Reading
    /// LocalPlayerStats or handling a message from an unseen sender therefore adds a row.
    /// </summary>
    PlayerStats GetPlayerStats(byte playerId)
    {
        PlayerStats info;
        if (playerStats.TryGetValue(playerId,out info))
        {
            return info;
        }

        info = new PlayerStats();
        info.playerId = playerId;
        info.goals = 0;

        info.leaderboardItem = Instantiate(leaderboardItem, leaderboard.transform);

        playerStats.Add(playerId, info);

        return info;
    }

    /// <summary>
    /// Even ids play for team 0 (Red) and odd ids for team 1 (Blue), so player 3 is Blue.
    /// </summary>
    public int GetPlayerTeam(byte playerId)
    {
        return playerId % 2;
    }

    string GetTeamName(int team)
    {
        return team == 0 ? "Red" : "Blue";
    }

    /// <summary>
    /// A team's score is its own players' goals plus the other team's own goals, so an own goal
    /// counts as a point for the scorer's opponents.
    /// </summary>
    int GetTeamScore(int team)
    {
        // Example: a red player with 2 goals and a blue player with 1 own goal give Red 3 and Blue
        // 0.
        int score = 0;
        foreach (PlayerStats stats in playerStats.Values)
        {
            if (GetPlayerTeam(stats.playerId) == team)
            {
                score += stats.goals;
            }
            else
            {
                // the other team's own goals count as points for this team
                score += stats.ownGoals;
            }
        }
        return score;
    }

    public override void Start()
    {
        // Football and FootballTeamIcon reach the mode through Instance.
        Instance = this;
        // The car the lobby spawns; a tag match before this one left its own player prefab set.
        Network.PlayerPrefabId = Network.Prefabs.GetPrefabId(playerPrefab);
        messageText.gameObject.SetActive(false);
        messageScale = messageText.transform.localScale;
        base.Start();
    }

    public override void Update()
    {
        base.Update();

        if (!sessionActive)
        {
            return;
        }

        // update display
        if (sessionEndTime > 0)
        {
            TimeSpan remaining = TimeSpan.FromSeconds(Mathf.Max(sessionEndTime - Network.SessionTime, 0));
            // Only minutes and seconds are shown: 125 seconds left reads 02:05.
            timerText.text = remaining.Minutes.ToString("00") + ":" + remaining.Seconds.ToString("00");
        }

        // Shows whole seconds until roundStartTime. On the first frame after it, roundStartTime
        // drops to 0, so GO! and the car's release happen once.
        if (roundStartTime > Network.SessionTime)
        {
            int seconds = Mathf.Max(roundStartTime - Network.SessionTime, 0);
            countdownText.gameObject.SetActive(true);
            countdownText.text = seconds.ToString();
        }
        else if (roundStartTime > 0)
        {
            roundStartTime = 0;

            countdownText.gameObject.SetActive(false);
            ShowMessage("GO!");
            // Undoes the kinematic lock set by MoveLocalPlayerToSpawnPoint; a local player must
            // exist at this point.
            Network.Scene.LocalPlayer.GetComponent<VehicleController>().body.isKinematic = false;
        }
        
        if (Camera.main != null)
        {
            GameObject player = Network.Scene.LocalPlayer;
            AutoCam cam = Camera.main.GetComponentInParent<AutoCam>();
            // Camera targets are filled only while they are empty, so this runs once per spawned
            // car for whichever camera rig is present.
            if (cam != null && cam.Target == null && player != null)
            {
                NetworkBody networkBody = player.GetComponentInChildren<NetworkBody>();
                if (networkBody != null)
                {
                    cam.SetTarget(networkBody.transform);
                }
            }
            
            FollowBody followBody = Camera.main.GetComponentInParent<FollowBody>();
            if (followBody != null && followBody.targetBody == null && player != null)
            {
                VehicleController vehicleController = player.GetComponent<VehicleController>();
                if (vehicleController != null)
                {
                    followBody.targetBody = vehicleController.body;
                    followBody.targetTransform = vehicleController.bodySyncTransform;

                    // For team 0, the camera's parent is turned 180° about the vertical axis,
                    // which requires Camera.main to have a parent.
                    if (GetPlayerTeam(Network.playerId) == 0)
                    {
                        // rotate to attack in right direction
                        Camera.main.transform.parent.rotation = Quaternion.Euler(0, 180, 0);
                    }
                }
            }
        }
    }

    void GetSpawnPoint(out Vector3 spawnPosition, out Quaternion spawnRotation)
    {
        // Needs at least one object tagged Respawn. Ids wrap around the points, so with 4 points
        // player 5 uses index 1.
        GameObject[] spawnPoints = GameObject.FindGameObjectsWithTag("Respawn");
        spawnPosition = spawnPoints[Network.playerId % spawnPoints.Length].transform.position;
        spawnRotation = spawnPoints[Network.playerId % spawnPoints.Length].transform.rotation;
    }

    public void OkButtonClicked()
    {
        if (!sessionActive)
        {
            // restart
            // After the session ends the same button reloads the scene instead of spawning.
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
        else
        {
            // During the match, the button hides the lobby and spawns the local car at its spawn
            // point.
            lobbyRoot.SetActive(false);
            Vector3 spawnPosition;
            Quaternion spawnRotation;
            GetSpawnPoint(out spawnPosition, out spawnRotation);
            Network.SpawnLocalPlayer(spawnPosition, spawnRotation);
        }
    }

    public IEnumerator ShowLobby(float delay)
    {
        // wait a little before showing the lobby to give the user an opportunity to
        // see what happened
        yield return new WaitForSecondsRealtime(delay);
        // The wait above is in real time, so Time.timeScale does not stretch it.
        lobbyRoot.SetActive(true);

        UpdateSessionResults();
    }


    public void AddGoal(byte playerId, int goalTeam)
    {
        // goalTeam is the team of the zone that was hit. Putting the ball into the other team's
        // zone is a goal, and into one's own team's zone an own goal; player 3 (Blue) scoring in a
        // team 0 zone earns a goal.
        if (GetPlayerTeam(playerId) != goalTeam)
        {
            GetPlayerStats(playerId).goals++;
            ShowMessage("GOAL!");
        }
        else
        {
            GetPlayerStats(playerId).ownGoals++;
            ShowMessage("WRONG GOAL!");
        }

        MoveLocalPlayerToSpawnPoint();

        // Kickoff is 4 seconds of session time away; Update shows the countdown and then frees the
        // car.
        roundStartTime = Network.SessionTime + 4;
        // force sync of scores
        networkBitsDirty = 0xFF;
        UpdateSessionResults();
    }

    void MoveLocalPlayerToSpawnPoint()
    {
        Vector3 spawnPosition;
        Quaternion spawnRotation;
        GetSpawnPoint(out spawnPosition, out spawnRotation);

        // move the local player to the spawn point

        Rigidbody rigidbody = Network.Scene.LocalPlayer.GetComponentInChildren<VehicleController>().body;
        // Making the body kinematic keeps physics from moving the car during the countdown and
        // lets position and rotation be set directly.
        rigidbody.isKinematic = true;
        rigidbody.position = spawnPosition;
        rigidbody.rotation = spawnRotation;
    }

    public void ShowMessage(string text)
    {
        StartCoroutine(AnimateShowMessage(text, 1.5f));
    }

    IEnumerator AnimateShowMessage(string text, float duration)
    {
        messageText.gameObject.SetActive(true);
        messageText.text = text;

        // The pop-in lasts 0.5 seconds: p rises from 0 to 1 and is eased by Animate.EaseOutBack.
        float timer = 0.5f;
        while(true)
        {
            // Capping the frame time stops one long frame from skipping most of the pop-in.
            float deltaTime = Mathf.Min(Time.deltaTime, Time.maximumDeltaTime);
            timer -= deltaTime;
            float p = (1-timer / 0.5f);
            p = Mathf.Clamp01(p);

            p = Animate.EaseOutBack(p);

            messageText.transform.localScale = messageScale * p;
            
            yield return null;
            // The check comes after the yield, so the frame with p at 1 is drawn before the loop
            // ends.
            if (timer <= 0)
            {
                break;
            }
        }

        // the scale-in animation counts towards the duration
        duration -= 0.5f;

        // With the 1.5 seconds that ShowMessage passes, the text stays for one more second after
        // the pop-in.
        if (duration > 0)
        {
            yield return new WaitForSeconds(duration);
        }
        messageText.gameObject.SetActive(false);

    }

    protected override void ConnectedToSession(bool connected, byte[] players)
    {
        owner = Network.playerId;

        // The end time counts from session creation, not from when this client joined.
        sessionEndTime = Network.SessionCreateTime + sessionLength;

        // if we are the first to join
        if (players.Length == 1)
        {
            // Only the first player in the session spawns the starting ball, 2 units above the
            // origin.
            SpawnBall(Vector3.up*2);
            // force sync of scores
            networkBitsDirty = 0xFF;
        }

        LocalPlayerStats.name = "Player";
        LocalPlayerStats.goals = 0;
        lobbyRoot.SetActive(true);
        UpdateSessionResults();
    }

    public void SpawnBall(Vector3 position)
    {
        Network.Scene.Instantiate(Network.playerId, tagObject, position, Quaternion.identity);
    }

    protected override void SessionReady()
    {
        // Stops Update's display work; the OK button now reloads the scene.
        sessionActive = false;

        okButton.GetComponentInChildren<TextMeshProUGUI>().text = "NEXT";
        // kill the player object
        Network.Scene.DestroyNetworkObject(Network.Scene.LocalPlayer);

        ShowMessage("SESSION OVER!");
        StartCoroutine(ShowLobby(2));
    }
    
    protected override bool NeedsOvertime()
    {
        return false;
    }

    protected override void OvertimeStarted()
    {
    }

    protected override void PlayerJoined(byte playerId, GameObject player, bool isNewPlayer)
    {
        player.name = "Player";
        GetPlayerStats(playerId).name = player.name;
        UpdateSessionResults();
    }

    protected override void PlayerLeft(byte playerId, GameObject player)
    {
        UpdateSessionResults();
    }

    public override void Serialize(NetDataWriter writer)
    {
        // Writes goals, then ownGoals; Deserialize reads them in the same order.
        writer.Put(LocalPlayerStats.goals);
        writer.Put(LocalPlayerStats.ownGoals);
    }

    public override void Deserialize(NetDataReader reader, byte sender)
    {
        // Values are stored under the sender id. A message shows only when a value changes, so
        // repeated syncs of the same score stay silent.
        PlayerStats stats = GetPlayerStats(sender);
        stats.name = "Player";

        var goals = reader.GetInt();
        if (stats.goals != goals)
        {
            stats.goals = goals;
            ShowMessage(GetTeamName(GetPlayerTeam(stats.playerId)) + " scored!");
        }
        var ownGoals = reader.GetInt();
        if (stats.ownGoals != ownGoals)
        {
            stats.ownGoals = ownGoals;
            // An own goal is a point for the other team, so a sender on team 1 raises the message
            // for Red.
            ShowMessage(GetTeamName((GetPlayerTeam(stats.playerId)+1)%2) + " scored!");
        }

        UpdateSessionResults();
    }
    
    string FormatResultText(int pos, byte player, string playerName, string result)
    {
        string color = player == Network.playerId ? "ffdf0f" : "ffffff";
        return string.Format("<nobr><color=#{4}>{0}.<space=1em>{1} ({2})\t\t{3}</color></nobr>", pos, playerName, GetTeamName(GetPlayerTeam(player)), result, color);
    }

    string FormatResultValue(int result)
    {
        return result.ToString() + "\uE001";
    }

    void UpdateSessionResults()
    {
        if (resultText == null)
        {
            return;
        }
        List<PlayerStats> stats = new List<PlayerStats>(playerStats.Values);
        // Sorts by net goals, highest first: 3 goals and 1 own goal (net 2) ranks above 1 goal and
        // none (net 1).
        stats.Sort((x, y) => y.goals - y.ownGoals - (x.goals - x.ownGoals));

        int showMax = 3;
        string resultLines = "";
        for (int i = 0; i < stats.Count; ++i)
        {
            string result = FormatResultText(i + 1, stats[i].playerId, stats[i].name, FormatResultValue(stats[i].goals - stats[i].ownGoals));
            // With the lobby open, every row goes into its leaderboard item, ordered by rank, and
            // resultText is left empty. Otherwise the top three rows plus the local player's row
            // go into resultText.
            if (lobbyRoot.activeSelf)
            {
                stats[i].leaderboardItem.GetComponentInChildren<TextMeshProUGUI>().text = result;
                stats[i].leaderboardItem.transform.SetSiblingIndex(i);
            }
            else if (i < showMax || stats[i].playerId == Network.playerId)
            {
                resultLines += result + "\n";
            }
        }
        resultText.text = resultLines;

        // Team scores come from GetTeamScore, so own goals count for the opponents here, unlike
        // the net figure on each row.
        int redScore = GetTeamScore(0);
        int blueScore = GetTeamScore(1);

        scoreText.text = "\uE001<color=#ff4040>"+ redScore +"</color> - <color=#0080ff>" + blueScore + "</color>\uE001";

    }
}
