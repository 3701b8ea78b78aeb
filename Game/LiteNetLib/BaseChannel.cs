/*
 * Base for a peer's send channels: subclasses supply SendNextPackets and ProcessPacket, while
 * AddToQueue appends outgoing packets to a queue shared under its own lock.
 */
using System.Collections.Generic;

namespace LiteNetLib
{
    internal abstract class BaseChannel
    {
        protected readonly NetPeer Peer;
        protected readonly Queue<NetPacket> OutgoingQueue;

        public int PacketsInQueue
        {
            get { return OutgoingQueue.Count; }
        }

        public abstract void SendNextPackets();
        public abstract void ProcessPacket(NetPacket packet);

        protected BaseChannel(NetPeer peer)
        {
            Peer = peer;
            // The queue starts with room for 64 packets and grows past that.
            OutgoingQueue = new Queue<NetPacket>(64);
        }

        public void AddToQueue(NetPacket packet)
        {
            lock (OutgoingQueue)
            {
                OutgoingQueue.Enqueue(packet);
            }
        }
    }
}
