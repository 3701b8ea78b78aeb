// Stand-in for the game's relay server: LiteNetLib sessions that forward each peer's packets to the others.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LiteNetLib;
using LiteNetLib.Utils;

// The packets the relay reads and writes, named and shaped as the game's Network declares them:
// NetPacketProcessor tells packets apart by a hash of the type name ("Network+ConnectInfo").
public static class Network
{
    public class ConnectInfo
    {
        public byte playerId { get; set; }
        public byte[] players { get; set; }
        public int serverTime { get; set; }
        public int sessionCreateTime { get; set; }
    }

    public class Bye
    {
        public byte playerId { get; set; }
    }

    public class SessionReady
    {
        public long timestamp { get; set; }
    }

    public class SessionUpdated
    {
        public string[] ids { get; set; }
    }

    public class FindSession
    {
        public string gameId { get; set; }
        public string playerId { get; set; }
        public string gameMode { get; set; }
        public int minPlayers { get; set; }
        public int maxPlayers { get; set; }
        public int joinWindow { get; set; }
    }

    public class LeaveSessionPacket
    {
        public byte playerId { get; set; }
    }
}

public class Relay
{
    class Member
    {
        public NetPeer Peer;
        public byte Id;
        public string PlayerId;
    }

    class Session
    {
        public string Key;
        public int MaxPlayers;
        public int CreateTime;
        public int JoinWindow;
        public bool Ready;
        public byte LastId;
        public List<Member> Members = new List<Member>();
    }

    // Exposes the processor's packet hash, so the relay knows which packets are its own.
    class Packets : NetPacketProcessor
    {
        public ulong Hash<T>()
        {
            return GetHash<T>();
        }
    }

    static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    static int Now => (int)(DateTime.UtcNow - UnixEpoch).TotalSeconds;

    readonly int port;
    readonly string key;
    readonly Packets packets = new Packets();
    readonly NetDataWriter writer = new NetDataWriter();
    readonly List<Session> sessions = new List<Session>();
    NetManager netManager;
    volatile bool stopped;

    // The port it listens on (the one given, or the free one picked for 0).
    public int Port => netManager.LocalPort;

    public Relay(int port, string key)
    {
        this.port = port;
        this.key = key;
    }

    public void Start()
    {
        var listener = new EventBasedNetListener();
        netManager = new NetManager(listener);

        listener.ConnectionRequestEvent += request => request.AcceptIfKey(key);
        listener.PeerConnectedEvent += peer => Console.WriteLine("Relay: peer " + peer + " connected");
        listener.PeerDisconnectedEvent += (peer, info) =>
        {
            Console.WriteLine("Relay: peer " + peer + " disconnected: " + info.Reason);
            Leave(peer);
        };

        packets.Subscribe<Network.FindSession, NetPeer>(FindSession, () => new Network.FindSession());
        packets.Subscribe<Network.LeaveSessionPacket, NetPeer>((packet, peer) => Leave(peer), () => new Network.LeaveSessionPacket());
        ulong findHash = packets.Hash<Network.FindSession>();
        ulong leaveHash = packets.Hash<Network.LeaveSessionPacket>();

        listener.NetworkReceiveEvent += (peer, reader, channel, deliveryMethod) =>
        {
            ulong hash = reader.AvailableBytes >= 8 ? reader.PeekULong() : 0;
            if (hash == findHash || hash == leaveHash)
            {
                packets.ReadAllPackets(reader, peer);
            }
            else
            {
                // Anything else goes unchanged to the other peers of the sender's session.
                var session = SessionOf(peer);
                foreach (var member in session?.Members ?? Enumerable.Empty<Member>())
                {
                    if (member.Peer != peer)
                    {
                        member.Peer.Send(reader.RawData, reader.UserDataOffset, reader.UserDataSize, channel, deliveryMethod);
                    }
                }
            }
            reader.Recycle();
        };

        netManager.Start(port);
        Console.WriteLine("Relay listening on UDP " + Port);
    }

    // Serves the peers until Stop.
    public void Run()
    {
        while (!stopped)
        {
            netManager.PollEvents();

            foreach (var session in sessions)
            {
                if (!session.Ready && Now > session.CreateTime + session.JoinWindow)
                {
                    session.Ready = true;
                    Console.WriteLine("Relay: session " + session.Key + " ready with " + session.Members.Count + " players");
                    SendToSession(session, new Network.SessionReady { timestamp = Now });
                }
            }

            Thread.Sleep(5);
        }
        netManager.Stop();
    }

    public void Stop()
    {
        stopped = true;
    }

    Session SessionOf(NetPeer peer)
    {
        return sessions.Find(s => s.Members.Exists(m => m.Peer == peer));
    }

    void Send<T>(NetPeer peer, T packet) where T : class, new()
    {
        writer.Reset();
        packets.Write(writer, packet);
        peer.Send(writer, DeliveryMethod.ReliableOrdered);
    }

    void SendToSession<T>(Session session, T packet) where T : class, new()
    {
        foreach (var member in session.Members)
        {
            Send(member.Peer, packet);
        }
    }

    // Puts the peer in an open session of that game and size (a new one when none is open).
    void FindSession(Network.FindSession packet, NetPeer peer)
    {
        Leave(peer);

        string sessionKey = packet.gameId + "/" + packet.gameMode + "/" + packet.minPlayers + "/" + packet.maxPlayers;
        var session = sessions.Find(s => s.Key == sessionKey && !s.Ready && s.Members.Count < s.MaxPlayers);
        if (session == null)
        {
            session = new Session { Key = sessionKey, MaxPlayers = packet.maxPlayers, CreateTime = Now, JoinWindow = packet.joinWindow };
            sessions.Add(session);
        }

        // Ids start at 1: the game's playerId 0 means "not connected".
        var member = new Member { Peer = peer, Id = ++session.LastId, PlayerId = packet.playerId };
        session.Members.Add(member);
        Console.WriteLine("Relay: peer " + peer + " joined session " + sessionKey + " as player " + member.Id);

        Send(peer, new Network.ConnectInfo
        {
            playerId = member.Id,
            players = session.Members.Select(m => m.Id).ToArray(),
            serverTime = Now,
            sessionCreateTime = session.CreateTime
        });
        SendToSession(session, new Network.SessionUpdated { ids = session.Members.Select(m => m.PlayerId).ToArray() });
    }

    // Takes the peer out of its session and says Bye to the others.
    void Leave(NetPeer peer)
    {
        var session = SessionOf(peer);
        if (session == null)
        {
            return;
        }

        var member = session.Members.Find(m => m.Peer == peer);
        session.Members.Remove(member);
        Console.WriteLine("Relay: player " + member.Id + " left session " + session.Key);
        SendToSession(session, new Network.Bye { playerId = member.Id });

        if (session.Members.Count == 0)
        {
            sessions.Remove(session);
        }
    }
}
