// Stand-in for the game's ServerLink backend: ciphered, length-prefixed BSON messages over TCP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

public class LinkService
{
    // The operation numbers the game sends in Message.Operation.
    public const int Handshake = 1, PollTime = 2, GetLeaderboard = 4, UpdatePlayerName = 5,
        GetLeaderboardPosition = 6, SaveProfile = 3, FetchProfile = 7;

    // ServerLink's XOR stream key (its placeholder, kept as is).
    static readonly byte[] key = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 };

    static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    class Player
    {
        public string Name;
        public int Fame;
        public JToken Profile;
    }

    readonly int port;
    readonly string relayServer;
    readonly string minVersion;
    readonly string fameId;
    readonly string dataFile;
    readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
    readonly Random random = new Random();
    readonly List<Socket> sockets = new List<Socket>();
    TcpListener listener;

    // The port it listens on (the one given, or the free one picked for 0).
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public LinkService(int port, string relayServer, string minVersion, string fameId, string dataFile)
    {
        this.port = port;
        this.relayServer = relayServer;
        this.minVersion = minVersion;
        this.fameId = fameId;
        this.dataFile = dataFile;

        if (dataFile != null && File.Exists(dataFile))
        {
            players = JsonConvert.DeserializeObject<Dictionary<string, Player>>(File.ReadAllText(dataFile));
        }
    }

    public void Start()
    {
        listener = new TcpListener(IPAddress.Any, port);
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var socket = listener.AcceptSocket();
                    lock (sockets)
                    {
                        sockets.Add(socket);
                    }
                    new Thread(() => Serve(socket)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }) { IsBackground = true }.Start();
    }

    // Stops listening and closes every client connection.
    public void Stop()
    {
        listener.Stop();
        lock (sockets)
        {
            sockets.ForEach(s => s.Close());
        }
    }

    // Each direction of a connection runs its own key offset from 0 over every byte, prefixes included.
    static void Cipher(byte[] data, ref ulong offset)
    {
        for (int i = 0; i < data.Length; i++)
        {
            data[i] ^= key[offset++ % (ulong)key.Length];
        }
    }

    static byte[] Read(Stream stream, int count, ref ulong offset)
    {
        var data = new byte[count];
        stream.ReadExactly(data, 0, count);
        Cipher(data, ref offset);
        return data;
    }

    void Serve(Socket socket)
    {
        Console.WriteLine("ServerLink: client " + socket.RemoteEndPoint + " connected");
        ulong readOffset = 0, writeOffset = 0;
        using var stream = new NetworkStream(socket, true);
        try
        {
            while (true)
            {
                int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(Read(stream, 4, ref readOffset), 0));
                JObject message;
                using (var reader = new BsonReader(new MemoryStream(Read(stream, length, ref readOffset))))
                {
                    message = JObject.Load(reader);
                }

                JObject reply;
                lock (players)
                {
                    reply = Handle(message);
                }
                if (reply == null)
                {
                    continue;
                }

                reply["MessageId"] = message["MessageId"];
                var memoryStream = new MemoryStream();
                memoryStream.Position = 4;
                using (var writer = new BsonWriter(memoryStream))
                {
                    reply.WriteTo(writer);
                }
                byte[] data = memoryStream.ToArray();
                BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.Length - 4)).CopyTo(data, 0);
                Cipher(data, ref writeOffset);
                stream.Write(data, 0, data.Length);
            }
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is JsonException)
        {
        }
        lock (sockets)
        {
            sockets.Remove(socket);
        }
        Console.WriteLine("ServerLink: client disconnected");
    }

    Player GetPlayer(string playerId)
    {
        if (!players.TryGetValue(playerId, out var player))
        {
            players[playerId] = player = new Player();
        }
        return player;
    }

    // Players by fame, most first.
    List<KeyValuePair<string, Player>> Ranking()
    {
        return players.Where(p => p.Value.Name != null).OrderByDescending(p => p.Value.Fame).ThenBy(p => p.Key).ToList();
    }

    JObject Handle(JObject message)
    {
        int operation = (int)message["Operation"];
        Console.WriteLine("ServerLink: operation " + operation);

        switch (operation)
        {
            case Handshake:
                return new JObject
                {
                    ["SessionToken"] = random.NextInt64(1, long.MaxValue),
                    ["ForceUpdate"] = CompareVersions((string)message["Version"], minVersion) < 0,
                    ["RelayServer"] = relayServer
                };

            case PollTime:
                long now = (long)(DateTime.UtcNow - UnixEpoch).TotalMilliseconds;
                return new JObject { ["TimeOffset"] = now - (long)message["ClientTime"] };

            case UpdatePlayerName:
                // The game sends it without waiting for a reply.
                GetPlayer((string)message["PlayerId"]).Name = (string)message["FriendlyName"];
                Console.WriteLine("ServerLink: player " + message["PlayerId"] + " is named " + message["FriendlyName"]);
                Persist();
                return null;

            case GetLeaderboard:
            {
                var ranking = Ranking();
                var entries = new JArray();
                for (int i = Math.Max((int)message["Begin"], 0); i < Math.Min((int)message["End"], ranking.Count); i++)
                {
                    entries.Add(new JObject
                    {
                        ["Position"] = i,
                        ["PlayerId"] = ranking[i].Key,
                        ["Name"] = ranking[i].Value.Name,
                        ["Fame"] = ranking[i].Value.Fame
                    });
                }
                return new JObject { ["LbId"] = message["LbId"], ["Entries"] = entries };
            }

            case GetLeaderboardPosition:
            {
                string playerId = (string)message["PlayerId"];
                var ranking = Ranking();
                int position = ranking.FindIndex(p => p.Key == playerId);
                return new JObject
                {
                    ["LbId"] = message["LbId"],
                    ["PlayerId"] = playerId,
                    ["Position"] = position,
                    ["Fame"] = position < 0 ? 0 : ranking[position].Value.Fame
                };
            }

            case SaveProfile:
            {
                var player = GetPlayer((string)message["PlayerId"]);
                var profile = message["Profile"] as JObject;
                player.Profile = profile;
                if (profile != null)
                {
                    player.Name = (string)profile["name"] ?? player.Name;
                    player.Fame = profile.SelectTokens("inventory.entries[*]")
                        .Where(e => (string)e["Id"] == fameId).Sum(e => (int?)e["Amount"] ?? 0);
                }
                Persist();
                return new JObject();
            }

            case FetchProfile:
            {
                var reply = new JObject();
                if (players.TryGetValue((string)message["PlayerId"], out var player) && player.Profile != null)
                {
                    reply["Profile"] = player.Profile;
                }
                return reply;
            }
        }

        Console.WriteLine("ServerLink: unknown operation " + operation);
        return null;
    }

    // Compares dotted versions part by part as numbers ("1.10" is above "1.9").
    static int CompareVersions(string a, string b)
    {
        var x = (a ?? "").Split('.');
        var y = (b ?? "").Split('.');
        for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
        {
            int.TryParse(i < x.Length ? x[i] : "0", out int p);
            int.TryParse(i < y.Length ? y[i] : "0", out int q);
            if (p != q)
            {
                return p.CompareTo(q);
            }
        }
        return 0;
    }

    void Persist()
    {
        if (dataFile != null)
        {
            File.WriteAllText(dataFile, JsonConvert.SerializeObject(players, Formatting.Indented));
        }
    }
}
