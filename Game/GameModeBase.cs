/*
 * Runs the shared match lifecycle that concrete game modes build on. Start subscribes to network
 * events and replays the current connection status. On Connected it searches for a session under
 * GetSessionKey. The session becomes ready either when the network raises sessionReady or when the
 * matchmaking timeout runs out in Update, and the shared sessionReady flag ensures only one of
 * these paths fires. Pausing the app saves the profile and quits to the menu. Two coroutines
 * refresh the ping and network stats labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LiteNetLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using Finger.Profile;
using Finger.Items;

public abstract class GameModeBase : NetworkComponent {
    /// <summary>
    /// Prefixed to the session key that GetSessionKey builds.
    /// </summary>
    private const int networkVersion = 1;

    /// <summary>
    /// Seconds counted down in Update while connected and not yet ready; a value of zero or less at
    /// start disables the fallback.
    /// </summary>
    public float matchmakeTimeout;
    public int sessionLength;
    public int joinWindow;
    public int maxOvertimeLength;
    public GameObject initializerPrefab;
    public TextMeshProUGUI pingText;
    public TextMeshProUGUI networkStatsText;

    public int minNumPlayers = 1;
    public int maxNumPlayers = 4;

    // Server address
    public string serverAddress = "game-server.example:22992";

    // Where additional match information is stored.
    protected MatchInfo match = new MatchInfo();

    public MatchInfo Match { get { return match; } }

    // The returned string is our game identifier and needs to be unique per game type. Returns VERSION + gameobject name + scene name.
    protected virtual string GetSessionKey() {
        // Plain concatenation with no separator: version 1, object "TagMode" and scene "Arena"
        // give "1TagModeArena".
        return networkVersion + name + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
    }

    [NonSerialized]
    public float sessionTimer;
    /// <summary>
    /// Set by whichever comes first, the network sessionReady event or the timeout in Update; once
    /// true, the countdown stops.
    /// </summary>
    bool sessionReady = false;

    /// <summary>
    /// Implemented by subclasses; Start wires these to the Network events they match.
    /// </summary>
    protected abstract void ConnectedToSession(bool connected, byte[] players);
    protected abstract void SessionReady();
    protected abstract void PlayerJoined(byte playerId, GameObject player, bool isNewPlayer);
    protected abstract void PlayerLeft(byte playerId, GameObject player);

    protected bool simulateNetworking;
    protected bool overtime;
    protected int overtimeStartTime;

    protected virtual void OnBackground()
    {

    }

    protected virtual void OnForeground()
    {

    }

    protected abstract bool NeedsOvertime();
    protected abstract void OvertimeStarted();

    /// <summary>
    /// Runs before Start, so the managed objects exist before network events are subscribed.
    /// </summary>
    public virtual void Awake()
    {
        // If the initializer is not initialized (part of the flowchart), initialize it!
        if (!Initializer.IsInitialized())
        {
            Instantiate(initializerPrefab);
            // While this is set, a NotConnected status does not send the player back to the menu.
            menuSkipped = true;
        }
    }

    public virtual void Start() {
        // Seeds the smoothed value with the current ping so UpdatePing's averaging starts from a
        // real reading.
        smoothPing = Network.Ping;

        if(pingText != null)
        {
            // The ping coroutine runs only when a label is assigned, since it writes to pingText
            // on every pass.
            StartCoroutine(UpdatePing(2f));
        }

        // Show network stats text
        if(PlayerPrefs.GetInt("networkStats", 0) > 0 && networkStatsText != null)
        {
            // Stats are shown only when the "networkStats" preference is above zero.
            networkStatsText.gameObject.SetActive(true);
            StartCoroutine(UpdateNetworkStats(1f));
        }

        // Cache channel type of messages (for easier message sending in OnMessage -methods)
        preferredNetworkChannel = DeliveryMethod.ReliableOrdered;

        // Register to network events
        Network.OnConnectedToSession += ConnectedToSession;
        // Every subscription made here is removed in OnDestroy, so a destroyed mode is not called
        // by later network events.
        Network.ConnectionStatusChanged += ConnectionStatusChanged;
        Network.Scene.sessionReady += SessionReadyInternal;
        Network.Scene.playerJoined += PlayerJoined;
        Network.Scene.playerLeft += PlayerLeft;

        // Trigger the connection method if we are already connected
        ConnectionStatusChanged(Network.ConnectionStatus);
    }


    /// <summary>
    /// Scene handlers are removed only while Network.Scene still exists, which avoids dereferencing
    /// a scene that is already gone.
    /// </summary>
    public virtual void OnDestroy() {
        // Unregister from network events
        Network.OnConnectedToSession -= ConnectedToSession;
        Network.ConnectionStatusChanged -= ConnectionStatusChanged;

        if (Network.Scene != null) {
            Network.Scene.sessionReady -= SessionReadyInternal;
            Network.Scene.playerJoined -= PlayerJoined;
            Network.Scene.playerLeft -= PlayerLeft;
        }
    }

    void ConnectionStatusChanged(Network.NetworkConnectionStatus status) {
        Debug.Log("GameModeBase - ConnectionStatusChanged: " + status);

        if (status == Network.NetworkConnectionStatus.Connected) {
            // This runs on every change to Connected, including the direct call at the end of
            // Start.
            Network.FindGameSession(GetSessionKey(), minNumPlayers, maxNumPlayers, joinWindow, DateTime.UtcNow.Ticks.ToString());
        }
        else if (status == Network.NetworkConnectionStatus.NotConnected && !menuSkipped) {
            // A lost connection returns to the menu unless the initializer was created by this
            // scene in Awake.
            QuitToMenu("disconnected");
        }
    }

    /// <summary>
    /// Provides the fallback path to SessionReady when the network does not report the session as
    /// ready in time.
    /// </summary>
    public virtual void Update() {
        // Trigger SessionReady on timeout
        if (matchmakeTimeout > 0 && !sessionReady && Network.ConnectionStatus == Network.NetworkConnectionStatus.Connected) {
            matchmakeTimeout -= Time.deltaTime;
            if (matchmakeTimeout < 0) {
                sessionReady = true;
                // Unsubscribes first, so a late network sessionReady event cannot call
                // SessionReady a second time.
                Network.Scene.sessionReady -= SessionReadyInternal;
                SessionReady();
            }
        }
    }

    /// <summary>
    /// The network timestamp is ignored; only the flag and the subclass hook matter here.
    /// </summary>
    void SessionReadyInternal(long timestamp) {
        sessionReady = true;
        SessionReady();
    }

    void OnApplicationPause(bool pause) {
        if (pause) {
            OnPause();
        }
        else {
            OnResume();
        }
    }

    /// <summary>
    /// Sets paused before quitting, so the matching OnResume knows a pause really happened.
    /// </summary>
    void OnPause() {
        paused = true;
        OnBackground();
        PlayerProfile.Save(null, null);
        QuitToMenu("paused");
    }

    /// <summary>
    /// Resume events without an earlier pause are ignored.
    /// </summary>
    void OnResume() {
        if (!paused) {
            return;
        }

        paused = false;

        OnForeground();
    }

    /// <summary>
    /// Logs the quit with current match counts and smoothed ping, counts the match as left on the
    /// local profile, then asks the scene's LevelLoader to load the menu.
    /// </summary>
    void QuitToMenu(string reason) {
        Analytics.Instance.LevelQuit(SceneManager.GetActiveScene().name, reason, match.PlayerCount, match.HumanPlayerCount, PlayerProfile.local.SelectedVehicle.Definition.vehicleName, BattlePass.Current.GetPlayerLevelInt(PlayerProfile.local), smoothPing);
        PlayerProfile.local.matchesLeft += 1;
        FindObjectOfType<LevelLoader>().GotoMainMenu();
    }

    bool paused;
    bool menuSkipped;

    // Ping
    protected int smoothPing;

    /// <summary>
    /// Each pass moves smoothPing 10% toward the latest ping, so 100 with a new reading of 200
    /// becomes 110. The label shows the raw ping, and it is only written once the smoothed value is
    /// above zero.
    /// </summary>
    IEnumerator UpdatePing(float interval)
    {
        while(true)
        {
            smoothPing = (int)Mathf.Lerp(smoothPing, Network.Ping, 0.1f);

            if(smoothPing > 0)
            {
                pingText.text = Network.Ping + "ms";
            }

            yield return new WaitForSeconds(interval);
        }
    }

    IEnumerator UpdateNetworkStats(float interval)
    {
        while (true)
        {
            networkStatsText.text = Network.Scene.DebugNetworkStats();
            yield return new WaitForSeconds(interval);
        }
    }
}
