/*
 * Runs the client side of the server link as a Unity component. The first instance takes
 * ServerLink.Instance, starts a connect attempt and starts a repeating time poll. When the link
 * reports connected, it sends a handshake and a time poll. When the link drops, it retries unless
 * an update is required. The handshake reply either forces UpdateRequired or passes the relay
 * address to ConnectToServer, and LateUpdate pumps the link so that reply callbacks run.
 */
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;
using static Network;

#region ServerAPI Messages

internal class HandshakeMessage : ServerLink.Message {
    public readonly int Operation = 1;

    public string Version;
}

internal class PollTimeMessage : ServerLink.Message {
    public readonly int Operation = 2;

    public long ClientTime;
    public long SessionToken;
}

internal class UpdatePlayerNameMessage : ServerLink.Message {
    public readonly int Operation = 5;

    public string PlayerId;
    public string FriendlyName;
}

internal class GetLeaderboardMessage : ServerLink.Message {
    public readonly int Operation = 4;

    public string LbId;
    public int Begin;
    public int End;
}

internal class GetLeaderboardPositionMessage : ServerLink.Message {
    public readonly int Operation = 6;

    public string LbId;
    public string PlayerId;
}

#endregion


public class ServerAPI : MonoBehaviour {

    public string host;
    public int port;

    public string developmentHost;
    public int developmentPort;

    public bool useDevelopmentServer;


    static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    long timeOffset;
    ServerLink link;
    long SessionToken;

    bool isTimeSyncDone;

    bool delayedPlayerNameChange = false;

    public static ServerAPI Instance;

    /// <summary>
    /// Milliseconds since the Unix epoch in UTC, sent as ClientTime in each poll.
    /// </summary>
    private long LocalTime =>
        (long) (DateTime.UtcNow - UnixEpoch).TotalMilliseconds;

    /// <summary>
    /// Integer division truncates toward zero, so 2500 ms gives 2 and -2500 ms gives -2; with no
    /// instance both accessors return 0.
    /// </summary>
    public static int TimeOffsetSeconds => Instance == null ? 0 : (int) (Instance.timeOffset / 1000);

    public static long TimeOffset => Instance == null ? 0 : Instance.timeOffset;
    public static bool IsTimeSyncDone => Instance != null && Instance.isTimeSyncDone;

    /// <summary>
    /// Only the first instance registers; later ones return before touching the link or starting
    /// coroutines.
    /// </summary>
    public void Awake() {
        if (Instance != null)
            return;

        Instance = this;

        link = ServerLink.Instance;
        link.ConnectionStatusChanged += OnServerLinkConnectionStatusChanged;

        StartCoroutine(Connect());
        StartCoroutine(PollTime());
    }

    /// <summary>
    /// Pumping the link here runs every reply callback on Unity's main thread, once per frame.
    /// </summary>
    void LateUpdate() {
        link?.ProcessMessages();
    }

    void OnDestroy() {
        link?.Disconnect();
    }

    int reconnectDelay = 0;

    IEnumerator Connect() {
        // No attempt is made once the server has demanded an update, or while the link is already
        // up.
        if (ServerLinkConnectionStatus == NetworkConnectionStatus.UpdateRequired ||
            link.IsConnected)
            yield break;

        yield return new WaitForSecondsRealtime(reconnectDelay);

        // Attempts wait 0, 1, 2, 3 and then 4 seconds for each later try; a successful connection
        // resets the delay to 2, so the next reconnect waits 2, then 3, then 4.
        reconnectDelay = Mathf.Clamp(reconnectDelay + 1, 0, 4);

        // Connect only starts an asynchronous socket connect, and its result arrives later through
        // ConnectionStatusChanged; an exception thrown here is only logged.
        try {
            if (useDevelopmentServer) {
                Debug.Log("Connecting to server link: DEVELOPMENT");
                link.Connect(developmentHost, developmentPort, SharedKey);
            }
            else {
                Debug.Log("Connecting to server link: PRODUCTION");
                link.Connect(host, port, SharedKey);
            }
        }
        catch (Exception e) {
            Debug.Log(e);
        }
    }

    /// <summary>
    /// ServerLink raises this with true after a connect succeeds, and with false after a failed
    /// connect or on Disconnect. Handshake and DoPollTime only queue messages, which ServerLink
    /// sends after its own handshake reply.
    /// </summary>
    void OnServerLinkConnectionStatusChanged(bool connected) {
        Debug.Log("Server link connected: " + connected);

        if (connected) {
            reconnectDelay = 2;
            Handshake();
            DoPollTime();
        }
        else {
            // connection is aborted, try to reconnect
            // but if its upgrade required, keep this status
            if (ServerLinkConnectionStatus != NetworkConnectionStatus.UpdateRequired) {
                ServerLinkConnectionStatus = NetworkConnectionStatus.NotConnected;
                StartCoroutine(Connect());
            }
        }
    }

    /// <summary>
    /// Returns early when offline. The reply's TimeOffset is kept in milliseconds, as
    /// TimeOffsetSeconds divides it by 1000.
    /// </summary>
    private void DoPollTime() {
        if (link == null || !link.IsConnected)
            return;

        link.SendMessage(new PollTimeMessage {
            ClientTime = LocalTime,
            SessionToken = SessionToken
        },
            msg => {
                // the result of DoPollTime() reveals the TimeOffset
                timeOffset = (long) msg["TimeOffset"];
                isTimeSyncDone = true;
            }
        );
    }

    /// <summary>
    /// Repeats every 10 seconds of scaled game time by restarting itself.
    /// </summary>
    IEnumerator PollTime() {
        DoPollTime();

        yield return new WaitForSeconds(10f);
        StartCoroutine(PollTime());
    }

    public void FetchRankLeaderboard(int startIndex, int endIndex, MessageReceived callback) {
        link.SendMessage(new GetLeaderboardMessage {
            LbId = "rank",
            Begin = startIndex,
            End = endIndex
        }, callback);
    }

    public void FetchRankLeaderboardPosition(string playerId, MessageReceived callback) {
        link.SendMessage(new GetLeaderboardPositionMessage {
            LbId = "rank",
            PlayerId = playerId
        }, callback);
    }

    public void UpdatePlayerName(string id, string name) {
        StartCoroutine(UpdatePlayerName_(id, name));
    }

    /// <summary>
    /// If not yet Connected, waits one second once, then queues the rename with no reply handler.
    /// </summary>
    IEnumerator UpdatePlayerName_(string id, string name) {
        if (connectionStatus != NetworkConnectionStatus.Connected) {
            yield return new WaitForSeconds(1f);
        }

        link.SendMessage(new UpdatePlayerNameMessage {
            PlayerId = id,
            FriendlyName = name,
        });
    }


    void Handshake() {
        Debug.Log("Sending handshake");
        link.SendMessage(new HandshakeMessage {
            Version = Application.version
        }, delegate(JObject msg) {
            SessionToken = (long) msg["SessionToken"];

            bool updateReq = (bool) msg["ForceUpdate"];
            // UpdateRequired is set before disconnecting, so the false status event that follows
            // starts no reconnect, and Connect refuses to run.
            if (updateReq) {
                ServerLinkConnectionStatus = NetworkConnectionStatus.UpdateRequired;
                ServerLink.Instance.Disconnect();
                return;
            }

            // Otherwise the reply names the relay server, which goes to ConnectToServer before the
            // status becomes Connected.
            ConnectToServer((string) msg["RelayServer"]);
            ServerLinkConnectionStatus = NetworkConnectionStatus.Connected;

            if (delayedPlayerNameChange) {
                delayedPlayerNameChange = false;
            }
        });
    }

    private NetworkConnectionStatus connectionStatus;

    public NetworkConnectionStatus ServerLinkConnectionStatus {
        get { return connectionStatus; }

        // Every assignment also calls UpdateConnectionStatus.
        private set {
            connectionStatus = value;
            UpdateConnectionStatus();
        }
    }

    bool isFocus = true;

    /// <summary>
    /// Losing focus marks time sync as not done until a later poll reply arrives; regaining focus
    /// requests one.
    /// </summary>
    void OnApplicationFocus(bool focus) {
        if (focus)
            DoPollTime();
        else
            isTimeSyncDone = false;
    }

    public static void TimeSync() {
        if (Instance != null)
            Instance.DoPollTime();
    }

    public static void SetTimeSyncDone(bool value) {
        if (Instance != null)
            Instance.isTimeSyncDone = value;
    }
}
