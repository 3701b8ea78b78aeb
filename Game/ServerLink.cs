/*
 * Carries BSON messages over an XOR-encrypted TCP socket, as a lazily created singleton. Connect
 * opens the socket asynchronously, starts a reader thread and sends a handshake with MessageId 0;
 * until its reply arrives, queued sends stay queued. The reader thread decodes frames into
 * receivedMessages and sets socketError on failure. ProcessMessages, called from the main thread,
 * disconnects on that flag, passes replies to one-shot handlers keyed by MessageId, and then
 * flushes the outgoing queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using UnityEngine;

public delegate void MessageReceived(JObject msg);

public class ServerLink {
    private static ServerLink instance;
    Thread asyncRead;

    /// <summary>
    /// Starts at 1 because MessageId 0 is used by the handshake that Connect sends.
    /// </summary>
    long messageId = 1;
    Dictionary<long, MessageReceived> msgHandlers = new Dictionary<long, MessageReceived>();
    Queue<JObject> receivedMessages = new Queue<JObject>();

    bool running = true;
    Socket conn;
    bool socketError = false;
    bool connecting = false;

    long SessionToken;
    Queue<Message> messageQueue = new Queue<Message>();

    private ServerLink() {
    }

    public static ServerLink Instance {
        get {
            if (instance == null)
                instance = new ServerLink();
            return instance;
        }
        set { }
    }

    public bool IsConnected => conn != null && conn.Connected;

    public MessageReceived OnMessageReceived;

    public void ProcessMessages() {
        // The reader thread only sets socketError; the disconnect and its status event happen
        // here, on the caller's thread.
        if (socketError) {
            socketError = false;
            Disconnect();
        }

        if (!IsConnected)
            return;

        // Handlers run while the lock is held, so the reader thread waits to enqueue until
        // dispatch finishes. A message with a registered MessageId goes to that handler and the
        // handler is removed; one with an unregistered id goes to OnMessageReceived; one lacking
        // MessageId is dropped.
        lock (receivedMessages) {
            if (receivedMessages != null && receivedMessages.Count > 0) {
                do {
                    var json = receivedMessages.Dequeue();

                    if (json.TryGetValue("MessageId", out var jMsgId)) {
                        long msgId = (long) jMsgId;
                        if (msgHandlers.ContainsKey(msgId)) {
                            msgHandlers[msgId](json);
                            msgHandlers.Remove(msgId);
                        }
                        else {
                            OnMessageReceived?.Invoke(json);
                        }
                    }
                } while (receivedMessages.Count > 0);
            }
        }

        // Queued sends wait for the handshake reply and are stamped with the game id given to
        // Connect.
        while (handshakeReady && messageQueue.Count > 0) {
            var msg = messageQueue.Dequeue();
            msg.GameId = gameId;
            RealSendMessage(msg);
        }
    }

    public void Disconnect() {
        // Does nothing when no socket exists. Shutdown errors are ignored because the socket is
        // closed either way, and clearing running ends the reader loop.
        if (conn != null) {
            try {
                conn.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException) {
            }

            conn.Close();
            conn = null;
            running = false;

            ConnectionStatusChanged?.Invoke(false);
        }
    }

    public void Shutdown() {
        Disconnect();
        // Clearing instance makes the next Instance access build a new link.
        running = false;
        instance = null;
    }

    public delegate void ConnectionStatusDelegate(bool connected);

    public ConnectionStatusDelegate ConnectionStatusChanged;

    bool handshakeReady = false;
    string gameId;

    public void Connect(string host, int port, string gid) {
        gameId = gid;

        if (IsConnected) {
            Debug.Log("Already connected.");
            return;
        }

        // Blocks a second attempt while an asynchronous connect is pending.
        if (connecting)
            return;

        connecting = true;
        // A new stream starts both keystreams at offset zero, and clearing handshakeReady keeps
        // sends queued until the new handshake reply.
        StreamCipher.Reset();
        handshakeReady = false;

        conn = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        // The continuation runs on the calling thread's synchronization context. IsCompleted is
        // also true for a faulted connect; IsConnected is then false, so only the false status
        // event is raised.
        conn.ConnectAsync(host, port).ContinueWith(delegate(Task task) {
                if (task.IsCompleted) {
                    if (IsConnected) {
                        asyncRead = new Thread(WaitMessages);
                        asyncRead.IsBackground = true;
                        running = true;
                        asyncRead.Start(conn);

                        msgHandlers[0] = delegate(JObject msg) {
                            handshakeReady = true;
                            Debug.Log("Handshake response");
                            SessionToken = (long) msg["SessionToken"];
                        };
                        // Sent directly rather than queued, since the queue is held until this
                        // reply sets handshakeReady.
                        RealSendMessage(new HandshakeMessage {
                            MessageId = 0,
                            Operation = 1,
                            GameId = gameId,
                            Version = Application.version
                        });
                    }

                    // Raised after the handshake goes out, so messages that listeners queue here
                    // are sent after its reply.
                    ConnectionStatusChanged?.Invoke(IsConnected);
                    connecting = false;
                }
            },
            TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Each frame is a 4-byte big-endian length followed by that many BSON bytes, all
    /// XOR-encrypted. Bytes are decrypted in arrival order, so decryptOffset advances once per
    /// received byte.
    /// </summary>
    void WaitMessages(object o) {
        Socket socket = (Socket) o;

        var buffer = new byte[512];
        int count = 0;
        int msgLen = 0;

        try {
            while (running) {
                if (socket.Poll(100, SelectMode.SelectError)) {
                    socketError = true;
                    running = false;
                }
                else if (socket.Poll(1000, SelectMode.SelectRead)) {
                    // length prefix
                    count = 0;
                    msgLen = 0;

                    while (count < 4) {
                        var read = socket.Receive(buffer, count, 4 - count, SocketFlags.None);
                        // Zero bytes from Receive means the peer closed; the exception reaches the
                        // outer catch, which sets socketError.
                        if (read == 0)
                            throw new SocketException((int) SocketError.ConnectionReset);
                        count += read;
                    }

                    if (count != 4) {
                        Debug.LogError("Could not read message length prefix!");
                    }


                    for (var i = 0; i < 4; i++) {
                        StreamCipher.Decrypt(ref buffer[i]);
                    }

                    // For example, decrypted prefix bytes 00 00 01 2C give 300.
                    msgLen = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));

                    // message
                    count = 0;
                    int received = 0;

                    using var memoryStream = new MemoryStream(4096);

                    while (count < msgLen) {
                        // Each read takes at most 512 bytes and never goes past this frame, so the
                        // next frame's bytes stay in the socket.
                        if (msgLen - count > buffer.Length)
                            received = socket.Receive(buffer);
                        else
                            received = socket.Receive(buffer, msgLen - count, SocketFlags.None);
                        if (received == 0)
                            throw new SocketException((int) SocketError.ConnectionReset);
                        count += received;

                        for (int i = 0; i < received; i++) {
                            StreamCipher.Decrypt(ref buffer[i]);
                        }

                        memoryStream.Write(buffer, 0, received);
                    }

                    if (count != msgLen) {
                        Debug.LogError("Could not read message!");
                    }

                    memoryStream.Position = 0;

                    // A frame that fails to parse is logged and skipped; its bytes were already
                    // decrypted, so the keystream stays in step.
                    try {
                        using var bsonReader = new BsonReader(memoryStream);
                        var serializer = new JsonSerializer();
                        var message = serializer.Deserialize<JObject>(bsonReader);
                        lock (receivedMessages) {
                            receivedMessages.Enqueue(message);
                        }
                    }
                    catch (Exception e) {
                        Debug.Log("Deserialize error: " + e);
                    }
                }
            }
        }
        catch (Exception) {
            socketError = true;
        }
    }

    /// <summary>
    /// The id and handler are recorded now, though the message is sent later from ProcessMessages.
    /// </summary>
    public void SendMessage(Message msg, MessageReceived cb) {
        msg.MessageId = messageId++;

        msgHandlers[msg.MessageId] = cb;
        SendMessage(msg);
    }

    public void SendMessage(Message msg) {
        messageQueue.Enqueue(msg);
    }

    private void RealSendMessage(Message msg) {
        MemoryStream memoryStream = new MemoryStream(512);
        using var bsonWriter = new BsonWriter(memoryStream);
        // The first 4 bytes are reserved for the length prefix, and the BSON is written after
        // them.
        memoryStream.Position = 4; // reserved
        var serializer = new JsonSerializer();
        serializer.Serialize(bsonWriter, msg);

        // For a 120-byte body the position is 124, so the prefix is 120, in network byte order.
        byte[] msgLen = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int) memoryStream.Position - 4));

        memoryStream.Position = 0;
        memoryStream.Write(msgLen, 0, 4);

        byte[] data = memoryStream.ToArray();

        // The prefix is encrypted together with the body, so each sent byte advances encryptOffset
        // once, in send order.
        for (int i = 0; i < data.Length; i++) {
            StreamCipher.Encrypt(ref data[i]);
        }

        conn.Send(data, data.Length, SocketFlags.None);
    }

    public void ReceiveMessages(MessageReceived cb) {
        OnMessageReceived += cb;
    }

    /// <summary>
    /// XORs each byte with the key entry at its stream offset modulo the key length, keeping a
    /// separate offset for each direction; with 8 entries, offset 10 uses entry 2. The offsets are
    /// static and shared by all links.
    /// </summary>
    public static class StreamCipher {
        // XOR stream key shared with the server (placeholder, replace with the real key)
        private static readonly byte[] key = {
            0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07
        };

        private static readonly UInt64 keyLength = (UInt64) key.Length;

        static UInt64 encryptOffset = 0;
        static UInt64 decryptOffset = 0;

        public static void Reset() {
            decryptOffset = encryptOffset = 0;
        }

        public static void Encrypt(ref byte ch) {
            Apply(ref ch, encryptOffset++);
        }

        public static void Decrypt(ref byte ch) {
            Apply(ref ch, decryptOffset++);
        }

        public static void Apply(ref byte ch, UInt64 offset) {
            ch = (byte) (ch ^ key[offset % keyLength]);
        }
    }


    #region Message definitions

    public class Message {
        public long MessageId;
        public int Operation;
        public string GameId;
    }

    private class HandshakeMessage : Message {
        public string Version;
    }

    #endregion
}
