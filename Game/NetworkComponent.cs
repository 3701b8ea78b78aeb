/*
 * Base for networked behaviours. It holds the scene id, owning player, delivery method, a
 * subclass-defined dirty mask and the transfer flag, and declares empty serialize hooks for
 * updates and creation. Ownership queries go through Network.
 */
using System.Runtime.CompilerServices;
using LiteNetLib.Utils;
using UnityEngine;

public class NetworkComponent : MonoBehaviour
{
    [HideInInspector]
    public int id;
    [HideInInspector]
    public byte owner;

    [System.NonSerialized]
    public LiteNetLib.DeliveryMethod preferredNetworkChannel;

    /// <summary>
    /// Bit meaning is defined by each subclass.
    /// </summary>
    [System.NonSerialized]
    public uint networkBitsDirty;

    public bool allowOwnershipTransfer;

    /// <summary>
    /// Unity's editor Reset callback; registers an enabled component with the first NetworkScene
    /// found, if there is one.
    /// </summary>
    public void Reset()
    {
        if (enabled)
        {
            var scene = FindObjectOfType<NetworkScene>();
            if (scene != null) scene.RegisterComponent(this);
        }
    }

    public virtual void Serialize(NetDataWriter writer) { }
    public virtual void Deserialize(NetDataReader reader, byte sender) { }

    public virtual void SerializeCreate(NetDataWriter writer) { }
    public virtual void DeserializeCreate(NetDataReader reader) { }

    public bool IsLocalPlayer      { get { return Network.IsLocalPlayer(owner); } }
    public bool IsLocalHumanPlayer { get { return Network.IsLocalHumanPlayer(owner); } }
    public bool IsLocalBotPlayer   { get { return Network.IsLocalBotPlayer(owner); } }

    public PlayerNetworkInfo NetworkInfo { get { return Network.Scene.GetPlayerNetworkInfo(owner); } }
}
