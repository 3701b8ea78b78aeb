/*
 * Runs a game's networking as a Unity component over LiteNetLib, in one of four modes. In Server
 * mode it acts as a relay: peers join one shared session with FindSession, get a byte id and the
 * member list, and have their other packets forwarded raw to the rest of the session. In Client
 * mode it connects to that relay, retries with a growing delay, and gets its player id and clock
 * offset from ConnectInfo. It then greets the others with a Hello exchange so each side sends its
 * owned objects. Local and PeerToPeer modes start no socket and pick the player id themselves.
 * Packets go through one shared NetPacketProcessor, events are drained in LateUpdate, and the
 * Awake-set singleton backs all the static members.
 */
using LiteNetLib;
using LiteNetLib.Utils;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Static members reach the last instance that ran Awake; most of them throw a
/// NullReferenceException if called before Awake or after Stop.
/// </summary>
public class Network : MonoBehaviour
{
    /// <summary>
    /// Sent by a client as soon as its ConnectInfo arrives; each receiver answers with
    /// HelloPacketAck and sends its owned objects.
    /// </summary>
    private class HelloPacket
    {
        public byte playerId { get; set; }
    }

    /// <summary>
    /// targetPlayer is the player who sent the HelloPacket and playerId is the one answering;
    /// receivers keep only acks whose targetPlayer is themselves.
    /// </summary>
    private class HelloPacketAck
    {
        public byte targetPlayer { get; set; }
        public byte playerId { get; set; }
    }

    /// <summary>
    /// Built by the server for a joining peer; players holds the ids of every peer in the session,
    /// the new one included, and serverTime is the server's SessionTime in seconds.
    /// </summary>
    public class ConnectInfo
    {
        public byte playerId { get; set; }
        public byte[] players { get; set; }
        public int serverTime { get; set; }
        public int sessionCreateTime { get; set; }
    }

    /// <summary>
    /// Sent by the server to the remaining session peers when one leaves.
    /// </summary>
    private class Bye
    {
        public byte playerId { get; set; }
    }

    /// <summary>
    /// timestamp is a SessionTime value in seconds, not milliseconds.
    /// </summary>
    private class SessionReady
    {
        public long timestamp { get; set; }
    }

    private class SessionUpdated
    {
        public string[] ids { get; set; }
    }

    /// <summary>
    /// Of these fields the server here reads only joinWindow (seconds); gameId is filled with the
    /// shared key.
    /// </summary>
    public class FindSession
    {
        public string gameId { get; set; }
        public string playerId { get; set; }
        public string gameMode { get; set; }
        public int minPlayers { get; set; }
        public int maxPlayers { get; set; }
        public int joinWindow { get; set; }
    }

    /// <summary>
    /// The server identifies the leaver by the tag of the connection it arrived on, not by this
    /// playerId.
    /// </summary>
    public class LeaveSessionPacket
    {
        public byte playerId { get; set; }
    }

    public class RaceFinishedPacket
    {
        public byte numPlayers { get; set; }
        public byte[] defeatedPlayers { get; set; }
    }

    public class RankUpdatePacket
    {
        public int rankDelta { get; set; }
    }

    /// <summary>
    /// Awake starts a listening socket only for Server and a client socket only for Client;
    /// FindScene assigns the player id in Local, Server and PeerToPeer.
    /// </summary>
    public enum NetworkMode
    {
        Local = 0,
        Client = 1,
        Server = 2,
        PeerToPeer = 3
    }

    /// <summary>
    /// deliveryMethod is the method of the datagram that carried the packet.
    /// </summary>
    public delegate void ReceivePacketDelegate(object packet, DeliveryMethod deliveryMethod);

    /// <summary>
    /// Replaced by InitializeRelay; port is also the listening port in Server mode.
    /// </summary>
    private string serverAddress = "localhost";
    private int port = 8900;

    /// <summary>
    /// Passed as the connection key by clients, required by the server's AcceptIfKey, and sent as
    /// gameId in FindSession.
    /// </summary>
    public string sharedKey = "sharedkey";
    public string sessionId = "default";

    public NetworkMode mode;
    public static NetworkMode Mode { get { return instance.mode; } set { instance.mode = value; } }

    public GameObject playerPrefab;
    public GameObject[] gamePrefabs;
    /// <summary>
    /// Stays -1 unless Awake registers playerPrefab.
    /// </summary>
    private int playerPrefabId = -1;

    private NetworkPrefabs prefabs = new NetworkPrefabs();

    /// <summary>
    /// One entry per finished Hello exchange, keyed by the other player's id in playerId.
    /// </summary>
    private List<HelloPacketAck> helloPacketAcks = new List<HelloPacketAck>();

    /// <summary>
    /// Per packet type, the delegates run by the single processor subscription made in
    /// SubscribePacket.
    /// </summary>
    private Dictionary<Type, List<ReceivePacketDelegate>> packetHandlers = new Dictionary<Type, List<ReceivePacketDelegate>>();
    private List<byte> localBotPlayers = new List<byte>();

    /// <summary>
    /// Set just before ReadAllPackets so subscribed handlers can see how the current datagram was
    /// sent.
    /// </summary>
    private DeliveryMethod currentPacketDeliveryMethod;

    private static Network instance = null;

    public static string SharedKey { get { return (instance != null) ? instance.sharedKey : null; } }
    public static NetworkPrefabs Prefabs { get { return instance.prefabs; } }

    /// <summary>
    /// Awake replaces this processor, so subscriptions made before Awake are lost.
    /// </summary>
    public static NetPacketProcessor packets = new NetPacketProcessor();
    /// <summary>
    /// 0 means no id yet; SpawnLocalPlayer and LateUpdate treat it as not in a session.
    /// </summary>
    public static byte playerId = 0;

    private readonly static DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private NetManager netManager;
    /// <summary>
    /// Shared by every Write call, so a returned writer must be sent before the next Write
    /// overwrites it.
    /// </summary>
    private static NetDataWriter packetWriter = new NetDataWriter();
    private EventBasedNetListener eventListener;

    public bool enableSmoothing;
    public static bool EnableSmoothing { get { return (instance != null) && instance.enableSmoothing; } }

    /// <summary>
    /// Copied into the NetManager every LateUpdate, so inspector changes apply at runtime.
    /// </summary>
    [Header("Simulate Packet Loss (%)")]
    [Range(0,100)]
    public int packetLoss;

    [Header("Simulate Latency (milliseconds)")]
    [Range(0, 500)]
    public int latency;

    /// <summary>
    /// Added on top of latency to form the upper bound of the simulated delay range.
    /// </summary>
    [Range(0, 500)]
    public int jitter;

    private NetworkScene scene;
    public static NetworkScene Scene { get { return  (instance != null) ? instance.scene : null; } }

    /// <summary>
    /// Server-side id source; pre-incremented, so the first joiner gets 1.
    /// </summary>
    private byte serverPlayerIdCounter;

    public delegate void SessionConnectedDelegate(bool connected, byte[] players);
    public static SessionConnectedDelegate OnConnectedToSession;

    public delegate void ConnectionStatusDelegate(NetworkConnectionStatus status);
    public static ConnectionStatusDelegate ConnectionStatusChanged;

    public enum NetworkConnectionStatus
    {
        NotConnected,
        Connected,
        UpdateRequired
    }

    /// <summary>
    /// Starts as NotConnected, the first enum value, so an initial NotConnected status is never
    /// signalled.
    /// </summary>
    private NetworkConnectionStatus prevSignaledConnectionStatus;

    /// <summary>
    /// Gates the Send method and most packet handlers; set by ConnectInfo and cleared on leave or,
    /// in Client mode, on relay loss.
    /// </summary>
    private bool connectedToSession;
    /// <summary>
    /// Seconds Connect waits before dialling; it grows by one per attempt up to 4.
    /// </summary>
    private int reconnectDelay;

    // Network Statistics
    private long bytesInPrev;
    private long bytesOutPrev;
    private float bytesIn;
    private float bytesOut;
    private float statsTimer;

    public static int PlayerPrefabId { get { return instance.playerPrefabId; } set { instance.playerPrefabId = value; } }

    /// <summary>
    /// Seconds a session stays open for joiners. Zero means no session is open, a positive value
    /// means the window counts from sessionCreateTime, and -1 means the window has passed and
    /// SessionReady was sent.
    /// </summary>
    private int sessionJoinWindow;
    /// <summary>
    /// Whole seconds added to local Unix time to match the server's SessionTime.
    /// </summary>
    private int sessionTimeOffset;
    private int sessionCreateTime;

    public static float MaxPredictionTime = 0.15f;

    /// <summary>
    /// Raises ConnectionStatusChanged only when the computed status differs from the last one
    /// raised.
    /// </summary>
    public static void UpdateConnectionStatus()
    {
        NetworkConnectionStatus status = ConnectionStatus;
        if (status != instance.prevSignaledConnectionStatus)
        {
            instance.prevSignaledConnectionStatus = status;
            if (ConnectionStatusChanged != null)
            {
                ConnectionStatusChanged(status);
            }
        }
    }

    /// <summary>
    /// True once any entry names this player. It holds both for an ack we sent after their Hello
    /// and for an ack they sent to us.
    /// </summary>
    public static bool IsHelloSequenceCompleted(byte playerId)
    {
        return instance.helloPacketAcks.FindIndex(obj => obj.playerId == playerId) != -1;
    }

    // Connection status as seen by ServerAPI
    public static NetworkConnectionStatus ConnectionStatus
    {
        // Connected only when the ServerAPI link and the relay are both up; any other link status
        // is passed through unchanged.
        get
        {
            // Using ServerAPI.Instance here instead of ServerAPI.IsLoggedIn so that ConnectionStatus
            // is NotConnected when 'GotoStartingScreen()' is called. This allows the menu to detect when the user
            // disconnects from the ServerAPI.
            if (ServerAPI.Instance == null)
            {
                return NetworkConnectionStatus.NotConnected;
            }

            if (ServerAPI.Instance.ServerLinkConnectionStatus == NetworkConnectionStatus.Connected)
            {
                // Server link seems to be connected, check if relay also is connected.
                if (!IsRelayConnected)
                {
                    return NetworkConnectionStatus.NotConnected;
                }
                else
                {
                    return NetworkConnectionStatus.Connected;
                }
            }
            else
            {
                return ServerAPI.Instance.ServerLinkConnectionStatus;
            }
        }
    }

    /// <summary>
    /// Local mode counts as connected without any socket.
    /// </summary>
    private static bool IsRelayConnected { get { return Mode == NetworkMode.Local || instance.netManager.GetPeersCount(ConnectionState.Connected) > 0; } }

    /// <summary>
    /// Dropped silently when not in a session or with no connected peer; it goes to every connected
    /// peer, which for a client is the relay that forwards it to the session.
    /// </summary>
    public static void Send<T>(T packet, DeliveryMethod method) where T : class, new()
    {
        if (instance.connectedToSession && instance.netManager.GetPeersCount(ConnectionState.Connected) > 0)
        {
            instance.netManager.SendToAll(Write(packet), method);
        }
    }

    /// <summary>
    /// Not gated by the session flag, so FindSession can go out before joining and
    /// LeaveSessionPacket while leaving.
    /// </summary>
    public static void SendToServer<T>(T packet, DeliveryMethod method) where T : class, new()
    {
        if (instance.netManager.GetPeersCount(ConnectionState.Connected) > 0)
        {
            instance.netManager.SendToAll(Write(packet), method);
        }
    }

    /// <summary>
    /// Returns the shared writer, reset and holding only this packet.
    /// </summary>
    public static NetDataWriter Write<T>(T packet) where T : class, new()
    {
        packetWriter.Reset();
        packets.Write(packetWriter, packet);
        return packetWriter;
    }

    /// <summary>
    /// The processor callback looks up the handler list on every packet, so later additions and
    /// removals take effect without resubscribing. Packets arriving while not in a session are
    /// dropped. Must be called after Awake, because Awake replaces the processor.
    /// </summary>
    public static void SubscribePacket<T>(ReceivePacketDelegate receivePacketDelegate) where T : class, new()
    {
        if (instance.packetHandlers.TryGetValue(typeof(T), out var handlers))
        {
            handlers.Add(receivePacketDelegate);
        }
        else
        {
            instance.packetHandlers[typeof(T)] = new List<ReceivePacketDelegate>() { receivePacketDelegate };
        }

        packets.Subscribe<T, NetPeer>((T packet, NetPeer peer) =>
        {
            if (!instance.connectedToSession)
            {
                return;
            }
            if (instance.packetHandlers.TryGetValue(typeof(T), out var packetHandlers))
            {
                foreach (var handler in packetHandlers)
                {
                    handler(packet, instance.currentPacketDeliveryMethod);
                }
            }
        }, () => new T());
    }

    /// <summary>
    /// Does nothing once the instance is gone, e.g. during teardown; the processor subscription
    /// stays but runs an emptied list.
    /// </summary>
    public static void UnsubscribePacket<T>(ReceivePacketDelegate receivePacketDelegate)
    {
        if (instance == null)
        {
            return;
        }

        if (instance.packetHandlers.TryGetValue(typeof(T), out var handlers))
        {
            handlers.Remove(receivePacketDelegate);
        }
    }

    /// <summary>
    /// The order matters. The instance and processor are set up before the nested types are
    /// registered and before StartServer or StartClient add their subscriptions.
    /// </summary>
    public void Awake()
    {
        Debug.Log("Awake");

        instance = this;

        packets = new NetPacketProcessor();

        eventListener = new EventBasedNetListener();
        netManager = new NetManager(eventListener);
        netManager.EnableStatistics = true;

        // Lets packet properties of type Vector2, Vector3 and Quaternion be serialized.
        packets.RegisterNestedType((writer, vector) => NetworkUtils.Put(writer, vector), reader => NetworkUtils.GetVector2(reader));
        packets.RegisterNestedType((writer, vector) => NetworkUtils.Put(writer, vector), reader => NetworkUtils.GetVector3(reader));
        packets.RegisterNestedType((writer, quaternion) => NetworkUtils.Put(writer, quaternion), reader => NetworkUtils.GetQuaternion(reader));

        SceneManager.sceneLoaded += SceneChanged;

        if (playerPrefab != null)
        {
            playerPrefabId = prefabs.RegisterPrefab(playerPrefab);
        }

        foreach (GameObject prefab in gamePrefabs)
        {
            prefabs.RegisterPrefab(prefab);
        }

        // Covers the scene already loaded at startup; later loads go through SceneChanged.
        FindScene();

        if (mode == NetworkMode.Server)
        {
            StartServer();
        }
        else if(mode == NetworkMode.Client)
        {
            StartClient();
        }
    }

    public static void ConnectToServer(string address)
    {
        instance?.InitializeRelay(address);
    }
    /// <summary>
    /// Expects "host:port", e.g. "localhost:8900". Anything with another number of colons, such as
    /// an IPv6 literal, is rejected. On a bad port number serverAddress has already been replaced
    /// and port is set to 0 by TryParse, but no connection is attempted.
    /// </summary>
    public void InitializeRelay(string address)
    {
        var args = address.Split(':');
        if (args.Length != 2)
        {
            Debug.LogError("Could not parse relay server address!");
            return;
        }

        serverAddress = args[0];
        if (!int.TryParse(args[1], out port))
        {
            Debug.LogError("Could not parse relay server address!");
            return;
        }

        StartCoroutine(Connect());
    }

    /// <summary>
    /// Both this and OnDestroy call Stop, so Stop can run twice on quit.
    /// </summary>
    public void OnApplicationQuit()
    {
        Stop();
    }

    public void OnDestroy()
    {
        Stop();
    }

    /// <summary>
    /// Clearing instance makes the null-checked static accessors return their defaults afterwards.
    /// </summary>
    private void Stop()
    {
        ServerLink.Instance.Shutdown();
        SceneManager.sceneLoaded -= SceneChanged;
        instance = null;
        if (netManager != null)
        {
            netManager.Stop();
        }
    }

    private void SceneChanged(UnityEngine.SceneManagement.Scene newScene, LoadSceneMode mode)
    {
        Debug.Log("SceneChanged");
        FindScene();
    }

    /// <summary>
    /// Local and Server always take id 1 and own the scene. PeerToPeer picks an id only once, from
    /// Unix seconds: 1000.4 % 254 = 238.4, plus 1 gives byte 239, so ids fall in 1..254. Client
    /// keeps the id from ConnectInfo. Activate runs last, after ownership is set.
    /// </summary>
    private void FindScene()
    {
        scene = FindObjectOfType<NetworkScene>();

        if (scene == null)
        {
            return;
        }
        scene.RegisterNetwork();

        if (mode == NetworkMode.Local || mode == NetworkMode.Server)
        {
            playerId = 1;
            scene.SetOwner(playerId);
        }
        else if (mode == NetworkMode.PeerToPeer)
        {
            if (playerId == 0)
            {
                playerId = (byte)(1 + (DateTime.UtcNow.Subtract(UnixEpoch).TotalSeconds % 254));
            }
        }

        scene.Activate();
    }

    /// <summary>
    /// Called once, from StartServer or StartClient. Events are queued and delivered in PollEvents
    /// from LateUpdate, so all handlers run on Unity's main thread.
    /// </summary>
    private void SetupEventHandlers()
    {
        netManager.UpdateTime = 0;

        // Only a server accepts incoming connections, and only with the matching key; clients
        // refuse all.
        eventListener.ConnectionRequestEvent += request =>
        {
            if (mode == NetworkMode.Server)
            {
                request.AcceptIfKey(sharedKey);
            }
            else
            {
                request.Reject();
            }
        };

        eventListener.PeerConnectedEvent += peer =>
        {
            Debug.Log("Peer connected: " + peer);

            UpdateConnectionStatus();
            if(mode == NetworkMode.Client)
            {
                // A later reconnect chain then starts at a 2-second wait instead of 0.
                reconnectDelay = 2;
            }
        };

        // Server: the peer leaves the session. Client: every remote player is removed but the
        // local one is kept, the session flag is cleared when a scene exists, and a reconnect
        // starts if no peer is left.
        eventListener.PeerDisconnectedEvent += (peer, disconnectInfo) =>
        {
            Debug.Log("Peer disconnected: " + peer + " - " + disconnectInfo.Reason + ", " + disconnectInfo.SocketErrorCode);
            
            if (mode == NetworkMode.Server)
            {
                LeaveServerSession(peer);
            }
            else if (mode == NetworkMode.Client)
            {
                helloPacketAcks.Clear();

                if (scene != null)
                {
                    // Keys are copied first so PlayerDisconnected can change the dictionary while
                    // looping.
                    var playerIds = new byte[scene.Players.Count];
                    scene.Players.Keys.CopyTo(playerIds, 0);

                    foreach (var playerId in playerIds)
                    {
                        if (playerId != Network.playerId)
                        {
                            scene.PlayerDisconnected(playerId);
                        }
                    }
                    connectedToSession = false;
                }

                UpdateConnectionStatus();

                if (instance.netManager.GetPeersCount(ConnectionState.Connected) <= 0)
                {
                    StartCoroutine(Connect());
                }
            }
        };

        eventListener.NetworkReceiveEvent += (fromPeer, dataReader, channel, deliveryMethod) =>
        {
            // Read before parsing, because FindSession sets the tag and LeaveSessionPacket clears
            // it. Neither of those packets is relayed, since relaying needs a tag both before and
            // after.
            bool wasInSession = fromPeer.Tag != null;

            try
            {
                currentPacketDeliveryMethod = deliveryMethod;
                packets.ReadAllPackets(dataReader, fromPeer);
            }
            catch (ParseException) when (mode == NetworkMode.Server)
            {
                // The server reads only its own packets (FindSession, LeaveSessionPacket); the game's it relays.
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
            }

            if (mode == NetworkMode.Server && wasInSession && fromPeer.Tag != null)
            {
                // Relay to the other peers of the session
                SendToSession(dataReader.RawData, dataReader.UserDataOffset, dataReader.UserDataSize, deliveryMethod, fromPeer);
            }
        };

        // Starts a reconnect whenever a socket error occurs with no connected peer.
        eventListener.NetworkErrorEvent += (endPoint, socketErrorCode) =>
        {
            if (instance != null && instance.netManager != null && instance.netManager.GetPeersCount(ConnectionState.Connected) <= 0)
            {
                StartCoroutine(Connect());
            }
        };

        // connectPacket
        packets.Subscribe<ConnectInfo, NetPeer>((connectInfo, peer) =>
        {
            connectedToSession = true;
            playerId = connectInfo.playerId;
            sessionCreateTime = connectInfo.sessionCreateTime;
            // Offset in whole seconds: serverTime 1000 and local 997.6 give (int)2.4 = 2.
            sessionTimeOffset = (int)(connectInfo.serverTime - (DateTime.UtcNow.Subtract(UnixEpoch).TotalSeconds));

            helloPacketAcks.Clear();

            // players includes this client, so a length of 1 means it is alone and becomes scene
            // owner.
            if (connectInfo.players.Length <= 1)
            {
                scene.SetOwner(playerId);
            }

            Send(new HelloPacket() { playerId = playerId }, DeliveryMethod.ReliableOrdered);

            if (OnConnectedToSession != null)
            {
                OnConnectedToSession(true, connectInfo.players);
            }
        }, () => new ConnectInfo());

        packets.Subscribe<Bye, NetPeer>((packet, peer) =>
        {
            if (!instance.connectedToSession)
            {
                return;
            }

            Debug.Log("Player disconnected: " + packet.playerId);
            scene.PlayerDisconnected(packet.playerId);
            helloPacketAcks.RemoveAll(obj => obj.playerId == packet.playerId);
        }, () => new Bye());

        packets.Subscribe<SessionReady>(packet => {

            if (!instance.connectedToSession)
            {
                return;
            }

            Debug.Log("Session ready.");
            scene.SessionReady(packet.timestamp);
        }, () => new SessionReady());

        packets.Subscribe<SessionUpdated>(packet => {

            if (!instance.connectedToSession)
            {
                return;
            }

            Debug.Log("Session updated.");
            scene.SessionUpdated(packet.ids);
        }, () => new SessionUpdated());

        if (mode == NetworkMode.Server)
        {
            // A peer joins the server's session with FindSession; the first one opens it for its join window.
            packets.Subscribe<FindSession, NetPeer>((packet, peer) =>
            {
                // A joiner's joinWindow opens the session only when none is open; a joinWindow of
                // 0 leaves it closed, so the next joiner restarts the create time.
                if (sessionJoinWindow == 0)
                {
                    sessionCreateTime = SessionTime;
                    sessionJoinWindow = packet.joinWindow;
                }
                byte playerId = ++serverPlayerIdCounter;
                // The tag is set before collecting ids, so the new peer appears in its own player
                // list.
                peer.Tag = playerId;
                var players = new List<byte>();
                foreach (var connectedPeer in netManager)
                {
                    if (connectedPeer.Tag != null) players.Add((byte)connectedPeer.Tag);
                }
                var connectPacket = new ConnectInfo() { playerId = playerId, players = players.ToArray(), serverTime = SessionTime, sessionCreateTime = sessionCreateTime };
                peer.Send(Write(connectPacket), DeliveryMethod.ReliableOrdered);
                // Late joiners after the window closed get SessionReady at once; while it is open,
                // LateUpdate sends it to all later.
                if (sessionJoinWindow < 0)
                {
                    peer.Send(Write(new SessionReady() { timestamp = SessionTime }), DeliveryMethod.ReliableOrdered);
                }
            }, () => new FindSession());

            packets.Subscribe<LeaveSessionPacket, NetPeer>((packet, peer) => LeaveServerSession(peer), () => new LeaveSessionPacket());
        }

        packets.Subscribe<HelloPacket, NetPeer>((packet, peer) =>
        {
            if (!instance.connectedToSession)
            {
                return;
            }

            // peer is the connection the packet arrived on; for a client that is the relay.
            if (peer == null)
            {
                return;
            }

            Debug.Log("Hello from peer: " + peer.Address + ":" + peer.Port);
            scene.SendOwnedToPeer(peer);

            // The ack goes to the whole session, and each receiver keeps it only if it is the
            // target; the local entry stores the greeter under playerId.
            Send(new HelloPacketAck() { playerId = playerId, targetPlayer = packet.playerId }, DeliveryMethod.ReliableOrdered);
            helloPacketAcks.Add(new HelloPacketAck() { playerId = packet.playerId, targetPlayer = playerId });
        }, () => new HelloPacket());

        // Not gated by the session flag; acks addressed to another player are ignored.
        packets.Subscribe<HelloPacketAck, NetPeer>((packet, peer) =>
        {
            if (packet.targetPlayer != playerId)
            {
                return;
            }

            helloPacketAcks.Add(packet);
            Debug.Log("Got hello packet ack from: " + packet.playerId);
        }, () => new HelloPacketAck());
    }

    // Takes the peer out of the server's session and says Bye to the others; the session closes when empty.
    private void LeaveServerSession(NetPeer peer)
    {
        if (peer.Tag == null)
        {
            return;
        }

        // The Bye is written while the tag still holds the id. The tag is then cleared so the
        // leaver is skipped, and an empty session resets the window so the next FindSession opens
        // a new one.
        var bye = Write(new Bye() { playerId = (byte)peer.Tag });
        peer.Tag = null;
        if (!SendToSession(bye.Data, 0, bye.Length, DeliveryMethod.ReliableOrdered, null))
        {
            sessionJoinWindow = 0;
        }
    }

    // Sends to the peers in the server's session but one; returns whether any peer got it.
    private bool SendToSession(byte[] data, int start, int length, DeliveryMethod method, NetPeer except)
    {
        bool sent = false;
        foreach (var peer in netManager)
        {
            if (peer != except && peer.Tag != null)
            {
                peer.Send(data, start, length, method);
                sent = true;
            }
        }
        return sent;
    }

    /// <summary>
    /// Only starts the socket; the first dial happens through ConnectToServer, with reconnectDelay
    /// 0 so it is immediate.
    /// </summary>
    private void StartClient()
    {
        SetupEventHandlers();
        netManager.Start();

        reconnectDelay = 0;
    }

    /// <summary>
    /// In Client mode the resulting disconnect event schedules a reconnect.
    /// </summary>
    public static void DisconnectRelay()
    {
        if (instance != null)
        {
            instance.netManager.DisconnectAll();
        }
    }

    /// <summary>
    /// Skips if already connected or an outgoing attempt is pending. It waits in real time,
    /// unaffected by timeScale, so delays run 0, 1, 2, 3, 4, 4 seconds, or 2, 3, 4 after a
    /// successful connect.
    /// </summary>
    private IEnumerator Connect()
    {
        if (IsRelayConnected)
        {
            Debug.Log("Relay already connected");
            yield break;
        }

        if (netManager.GetPeersCount(ConnectionState.Outgoing) > 0)
        {
            yield break;
        }

        yield return new WaitForSecondsRealtime(reconnectDelay);
        reconnectDelay = Mathf.Clamp(reconnectDelay + 1, 0, 4);

        netManager.Connect(serverAddress, port, sharedKey);

        Debug.Log("Connecting to " + serverAddress + ":" + port);
    }

    private void StartServer()
    {
        SetupEventHandlers();
        netManager.Start(port);
    }

    public static int SessionCreateTime { get { return instance.sessionCreateTime; } }
    /// <summary>
    /// Server-aligned Unix seconds; on the server and in Local mode the offset is 0.
    /// </summary>
    public static int SessionTime { get { return (int)(DateTime.UtcNow.Subtract(UnixEpoch).TotalSeconds) + instance.sessionTimeOffset; } }
    /// <summary>
    /// Millisecond resolution locally, but the offset is in whole seconds.
    /// </summary>
    public static long SessionTimeMilliseconds { get { return (long)(DateTime.UtcNow.Subtract(UnixEpoch).TotalMilliseconds) + instance.sessionTimeOffset * 1000L; } }

    /// <summary>
    /// Aligned through ServerAPI's offset rather than the session's.
    /// </summary>
    public static int Time { get { return (int)(DateTime.UtcNow.Subtract(UnixEpoch).TotalSeconds) + ServerAPI.TimeOffsetSeconds;  } }
    public static long TimeMilliseconds { get { return (long)(DateTime.UtcNow.Subtract(UnixEpoch).TotalMilliseconds) + ServerAPI.TimeOffset; } }

    public static bool IsTimeSyncDone { get { return ServerAPI.IsTimeSyncDone; } }

    /// <summary>
    /// Day is whole UTC days since the epoch; DayTimeLeft counts seconds to the next UTC midnight,
    /// e.g. Time % 86400 = 86000 gives 400.
    /// </summary>
    public static int Day { get { return Time / 86400; } }
    public static int DayTimeLeft { get { return 86400 - (Time % 86400); } }

    /// <summary>
    /// The window is stored in both modes. Local starts a one-player session at once and LateUpdate
    /// raises SessionReady when the window ends; other modes ask the server.
    /// </summary>
    public static void FindGameSession(string filter, int minNumPlayers, int maxNumPlayers, int joinWindow, string playerId)
    {
        instance.sessionJoinWindow = joinWindow;

        if (Mode == NetworkMode.Local)
        {
            instance.sessionCreateTime = Network.Time;
            instance.sessionTimeOffset = 0;
            OnConnectedToSession?.Invoke(true, new byte[] { Network.playerId });
        }
        else
        {
            SendToServer(new FindSession() { gameId = instance.sharedKey, gameMode = filter, minPlayers = minNumPlayers, maxPlayers = maxNumPlayers, playerId = playerId, joinWindow = joinWindow }, DeliveryMethod.ReliableOrdered);
        }
    }

    public static bool IsConnectedToSession { get { return instance != null && instance.connectedToSession; } }

    /// <summary>
    /// The flag is cleared right after sending, so packets still in flight from the session are
    /// ignored.
    /// </summary>
    public static void LeaveGameSession()
    {
        if (instance.connectedToSession)
        {
            SendToServer(new LeaveSessionPacket() { playerId = playerId }, DeliveryMethod.ReliableOrdered);
            instance.connectedToSession = false;
        }
    }

    /// <summary>
    /// Returns null with a log when there is no id, no scene, no valid player prefab, or the player
    /// is already spawned; the position defaults to the scene's spawn point for this id.
    /// </summary>
    public static GameObject SpawnLocalPlayer(Vector3? position = null, Quaternion? rotation = null, NetworkPrefabs.SerializeGenerated serialize = null)
    {
        if (playerId == 0)
        {
            Debug.LogError("Not connected to session, playerId = 0");
            return null;
        }

        if (Network.Scene == null)
        {
            Debug.LogError("NetworkScene not found");
            return null;
        }

        Debug.Log("Spawn local player: " + playerId);

        if (!Network.Prefabs.IsValid(Network.PlayerPrefabId))
        {
            Debug.Log("Invalid player prefab: " + Network.PlayerPrefabId);
            return null;
        }

        if (Network.Scene.Players.ContainsKey(Network.playerId) && Network.Scene.Players[Network.playerId] != null)
        {
            Debug.LogError("Player already spawned!");
            return null;
        }

        return Network.Scene.Instantiate(Network.playerId, Network.PlayerPrefabId, position ?? Network.Scene.GetPlayerSpawnPosition(Network.playerId), rotation ?? Quaternion.identity, null, 0,  null, serialize);
    }

    public static string DebugText()
    {
        // Unity's bool conversion also treats destroyed objects as missing.
        if (!instance || !instance.scene)
        {
            return String.Empty;
        }

        String str = "Frame=" + instance.scene.Frame + "\nIN: " + instance.bytesIn + "  OUT: " + instance.bytesOut + "\n\nPlayer: " + playerId + "\nPeers connected: " + instance.netManager.ConnectedPeersCount + "\n";
        foreach (NetPeer peer in instance.netManager)
        {
            str += peer.Address + " --- Ping: " + peer.Ping;
        }

        return str;
    }

    /// <summary>
    /// For a client the first peer is the relay, so this is the round trip to it.
    /// </summary>
    public static int Ping { get { return (instance.netManager.ConnectedPeersCount > 0) ? instance.netManager.FirstPeer.Ping : 0; } }

    /// <summary>
    /// Outgoing scene state is queued before PollEvents handles incoming events. Byte rates are
    /// averaged over the time just above one second since the last sample.
    /// </summary>
    public void LateUpdate()
    {
        if (netManager == null)
        {
            return;
        }

        int minLatency = latency;
        int maxLatency = latency + jitter;

        netManager.SimulateLatency = maxLatency > 0;
        netManager.SimulationMinLatency = minLatency;
        netManager.SimulationMaxLatency = maxLatency;

        netManager.SimulatePacketLoss = packetLoss > 0;
        netManager.SimulationPacketLossChance = packetLoss;

        if (playerId != 0 && scene != null)
        {
            scene.SendUpdate();
        }

        netManager.PollEvents();

        statsTimer += UnityEngine.Time.deltaTime;
        if (statsTimer > 1.0f)
        {
            bytesIn = (netManager.Statistics.BytesReceived - bytesInPrev) / statsTimer;
            bytesOut = (netManager.Statistics.BytesSent - bytesOutPrev) / statsTimer;
            bytesInPrev = netManager.Statistics.BytesReceived;
            bytesOutPrev = netManager.Statistics.BytesSent;
            statsTimer = 0;
        }

        // E.g. create time 1000 and window 30 fire once SessionTime reaches 1031. The server sends
        // to every connected peer, while Local calls the scene directly.
        if ((mode == NetworkMode.Local || mode == NetworkMode.Server) && sessionJoinWindow > 0 && Network.SessionTime > (sessionCreateTime + sessionJoinWindow))
        {
            sessionJoinWindow = -1;
            if (mode == NetworkMode.Server)
            {
                netManager.SendToAll(Write(new SessionReady() { timestamp = Network.SessionTime }), DeliveryMethod.ReliableOrdered);
            }
            else
            {
                scene.SessionReady(Network.SessionTime);
            }
        }
    }

    /// <summary>
    /// A copy, so callers cannot change the list; null without an instance.
    /// </summary>
    public static Byte[] LocalBotPlayers { get { return instance?.localBotPlayers.ToArray(); } }
    /// <summary>
    /// Duplicates are kept, and RemoveLocalBot removes one occurrence.
    /// </summary>
    public static void AddLocalBot(byte localPlayerId)
    {
        instance?.localBotPlayers.Add(localPlayerId);
    }
    public static void RemoveLocalBot(byte localPlayerId)
    {
        instance?.localBotPlayers.Remove(localPlayerId);
    }

    /// <summary>
    /// True only for the smallest id in the scene, e.g. players {3, 5, 7} give 3; with no scene or
    /// players every id counts as first.
    /// </summary>
    public static bool IsFirstPlayer(byte playerId)
    {
        var playerIds = instance?.scene?.Players.Keys;
        if (playerIds?.Count > 0)
        {
            byte min = 255;
            foreach (var id in playerIds)
            {
                if (id < min) min = id;
            }
            return playerId == min;
        }
        return true;
    }

    /// <summary>
    /// Counts both the human player and any registered local bots.
    /// </summary>
    public static bool IsLocalPlayer(byte playerId)
    {
        return playerId == Network.playerId || instance.localBotPlayers.Contains(playerId);
    }

    public static bool IsLocalHumanPlayer(byte playerId)
    {
        return playerId == Network.playerId;
    }

    public static bool IsLocalBotPlayer(byte playerId)
    {
        return instance.localBotPlayers.Contains(playerId);
    }
}
