using System;
using System.Collections.Generic;
using System.Linq;
using LiteNetLib;
using LiteNetLib.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// NetworkScene represents a networked game scene and handles the state of networked
/// objects in the scene.
/// </summary>
public class NetworkScene : MonoBehaviour
{
    public enum GameObjectFlag
    {
        None = 0,  // Don't set this one as it's reserved
        Transferrable = 1,
    }

    public delegate void OnBeforeSerializeDelegate(GameObject gameObject);
    public delegate void PlayerJoinEvent(byte playerId, GameObject player, bool isNewPlayer);
    public delegate void PlayerLeaveEvent(byte playerId, GameObject player);
    public delegate void SessionReadyEvent(long timestamp);
    public delegate void SessionUpdatedEvent(string[] ids);

    public PlayerJoinEvent playerJoined;
    public SessionReadyEvent sessionReady;
    public SessionUpdatedEvent sessionUpdated;
    public PlayerLeaveEvent playerLeft;

    public Dictionary<byte, GameObject> Players { get; } = new Dictionary<byte, GameObject>();

    public uint Frame => GetPlayerNetworkInfo(Network.playerId).LocalEstimatedFrame;

    public PlayerNetworkInfo GetPlayerNetworkInfo(byte player)
    {
        if (!playerNetworkInfo.TryGetValue(player, out var info))
        {
            info = new PlayerNetworkInfo();
            playerNetworkInfo.Add(player, info);
        }

        return info;
    }

    public NetworkComponent GetNetworkComponentById(int id)
    {
        return componentsById.TryGetValue(id, out var component) ? component : null;
    }

    public GameObject LocalPlayer
    {
        get
        {
            return Players.TryGetValue(Network.playerId, out var value) ? value : null;
        }
    }

    [HideInInspector]
    public List<NetworkComponent> networkComponents = new List<NetworkComponent>();

    [HideInInspector]
    [SerializeField]
    private int nextFreeId = 1;  // Network Component Ids are unique

    private Dictionary<byte, PlayerNetworkInfo> playerNetworkInfo = new Dictionary<byte, PlayerNetworkInfo>();

    // All objects created by this player for this scene
    private List<CreateObjectPacket> createdObjects = new List<CreateObjectPacket>();
    // Objects that may be transferred to other players when the current owner leaves
    private List<CreateObjectPacket> transferrableObjects = new List<CreateObjectPacket>();

    private Dictionary<int, NetworkComponent> componentsById = new Dictionary<int, NetworkComponent>();

    private SceneUpdatePacket updatePacket = new SceneUpdatePacket();

    private NetDataWriter componentDataWriter = new NetDataWriter(true, 1400);
    private NetDataReader componentDataReader = new NetDataReader();

    private NetDataWriter netDataWriter = new NetDataWriter(true, 1400);
    private NetDataReader netDataReader = new NetDataReader();

    private int NewId(byte owner)
    {
        return ((owner & 0xff) << 24) | (nextFreeId++ & 0x00ffffff);
    }

    /// <summary>
    /// This function is used to get the short id for a component on the wire (used in network packets). 
    /// The real id must contain the owner id of the component so this function must be 
    /// used only when sending/receiving packets, all the other time the real id should be used.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    private ushort GlobalIdToLocalId(int id)
    {
        return (ushort)(id & 0x0000ffff);
    }

    /// <summary>
    /// ids are stored locally with a player id prefix to avoid conflicts.
    /// This function converts a local id (from the remote player perspective) to the local id.
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="localId"></param>
    /// <returns></returns>
    private int LocalIdToGlobalId(byte playerId, ushort localId)
    {
        return ((playerId & 0xff) << 24) | localId;
    }

    public void SetPlayerObject(byte playerId, GameObject gameObject)
    {
        var isNewPlayer = !Players.ContainsKey(playerId);
        Players[playerId] = gameObject;

        if (gameObject != null && playerJoined != null)
        {
            if (gameObject.activeSelf)
            {
                playerJoined.Invoke(playerId, gameObject, isNewPlayer);
            }
            else
            {
                gameObject.AddComponent<CallWhenActive>().callback = () =>
                {
                    playerJoined.Invoke(playerId, gameObject, isNewPlayer);
                };
            }
        }
    }
    
    /// <summary>
    /// Called when a remote player disconnects from the session or when the local player is forced to
    /// disconnect due to errors.
    /// </summary>
    /// <param name="playerId"></param>
    public void PlayerDisconnected(byte playerId)
    {
        // Destroy the player object for the disconnected player.
        GameObject playerObject = null;
        if (Players.TryGetValue(playerId, out playerObject))
        {
            Players.Remove(playerId);
        }

        if (playerLeft != null)
        {
            playerLeft.Invoke(playerId, playerObject);
        }

        if (playerObject != null)
        {
            Destroy(playerObject);
        }

        if (Network.IsFirstPlayer(Network.playerId))
        {
            // Take ownership of any transferrable objects owned by the disconnected player
            foreach (var createPacket in transferrableObjects)
            {
                if (createPacket.owner == playerId)
                {
                    createPacket.owner = Network.playerId;
                    createdObjects.Add(createPacket);
                }
            }
            transferrableObjects.RemoveAll((createPacket) => { return createPacket.owner == Network.playerId; });

            if (playerId != Network.playerId)
            {
                // Take ownership of any network objects owned by this player which allow ownership transfer.
                foreach (var component in networkComponents)
                {
                    if (component.allowOwnershipTransfer &&
                        component.owner == playerId)
                    {
                        component.owner = Network.playerId;
                    }
                }
            }
        }
    }

    /// <summary>
    /// When the network component is registered we can do everything required to prepare
    /// the scene for the session.
    /// </summary>
    public void RegisterNetwork()
    {
        UnregisterNetwork();

        networkComponents.RemoveAll((networkComponent) => { return networkComponent == null; });

        foreach (var networkComponent in networkComponents)
        {
            componentsById[networkComponent.id] = networkComponent;
            networkComponent.gameObject.SetActive(false);
        }

        Network.SubscribePacket<CreateObjectPacket>(OnReceiveCreateObject);
        Network.SubscribePacket<DestroyObjectPacket>(OnReceiveDestroyObject);
        Network.SubscribePacket<SceneUpdatePacket>(OnReceiveSceneUpdate);
    }

    public void OnDestroy()
    {
        UnregisterNetwork();
    }

    private void UnregisterNetwork()
    {
        Network.UnsubscribePacket<CreateObjectPacket>(OnReceiveCreateObject);
        Network.UnsubscribePacket<DestroyObjectPacket>(OnReceiveDestroyObject);
        Network.UnsubscribePacket<SceneUpdatePacket>(OnReceiveSceneUpdate);
    }

    private void OnReceiveCreateObject(object packetObj, DeliveryMethod deliveryMethod)
    {
        var createPacket = (CreateObjectPacket)packetObj;
        if (!Network.Prefabs.IsValid(createPacket.prefab))
        {
            return;
        }

        if (Network.Mode == Network.NetworkMode.Client)
        {
            foreach (var componentId in createPacket.componentIds)
            {
                if (componentsById.ContainsKey(componentId))
                {
                    return;
                }
            }
        }

        componentDataReader.SetSource(createPacket.parameters);

        NetworkComponent parent = null;
        if (createPacket.parentId >= 0)
        {
            componentsById.TryGetValue(createPacket.parentId, out parent);
            if (parent == null)
            {
                Debug.LogError("Invalid parent id: " + createPacket.parentId);
            }
        }
        var createdObject = Network.Prefabs.InstantiatePrefab(createPacket.prefab, createPacket.position, createPacket.rotation, componentDataReader, parent != null ? parent.transform : null);
        var createdComponents = createdObject.GetComponentsInChildren<NetworkComponent>();
        if (createdComponents.Length != createPacket.componentIds.Length)
        {
            Debug.LogError("Prefab components don't match");
            Destroy(createdObject);
            return;
        }

        if (Network.IsLocalPlayer(createPacket.owner))
        {
            createdObjects.Add(createPacket);
        }
        else
        {
            // If the object is not local We need to inform the scene that the object may be transferred
            // to other players if the current owner leaves.
            if (createPacket.HasFlag(GameObjectFlag.Transferrable))
            {
                transferrableObjects.Add(createPacket);
            }
        }

        componentDataReader.SetSource(createPacket.data);
        for (var i = 0; i < createdComponents.Length; ++i)
        {
            var networkComponent = createdComponents[i];
            networkComponent.id = createPacket.componentIds[i];
            networkComponent.owner = createPacket.owner;
            networkComponent.DeserializeCreate(componentDataReader);
            networkComponents.Add(networkComponent);
            componentsById[networkComponent.id] = networkComponent;
        }

        for (var i = 0; i < createdComponents.Length; ++i)
        {
            if (componentDataReader.EndOfData)
            {
                break;
            }
            createdComponents[i].Deserialize(componentDataReader, createPacket.owner);
        }

        if (createPacket.prefab == Network.PlayerPrefabId && createPacket.owner != 0)
        {
            SetPlayerObject(createPacket.owner, createdObject);
        }
    }

    private void OnReceiveDestroyObject(object packetObj, DeliveryMethod deliveryMethod)
    {
        var packet = (DestroyObjectPacket)packetObj;

        transferrableObjects.RemoveAll((createPacket) => { return createPacket.id == packet.id; });

        foreach (var netCompId in packet.componentIds)
        {
            if (componentsById.TryGetValue(netCompId, out var component))
            {
                // Remove component early so OnDestroy doesn't deserialize
                componentsById.Remove(netCompId);

                if (component != null)
                {
                    Destroy(component.gameObject);
                }
            }
        }
    }

    private void OnReceiveSceneUpdate(object packetObj, DeliveryMethod deliveryMethod)
    {
        var updatePacket = (SceneUpdatePacket)packetObj;
        netDataReader.SetSource(updatePacket.data);

        if (deliveryMethod == DeliveryMethod.Unreliable)
        {
            var info = GetPlayerNetworkInfo(updatePacket.sender);
            if (updatePacket.GetFrame() <= info.LastReceivedFrame)
            {
                // This update is late, ignore it.
                return;
            }

            info.Ping = updatePacket.GetPing();
            info.LastReceivedFrame = updatePacket.GetFrame();

            if (info.LocalEstimatedFrame < info.LastReceivedFrame)
            {
                info.LocalEstimatedFrame = info.LastReceivedFrame;
                info.TimeAccum = 0.0f;  // We start the frame now, no need to catch up
            }

            var latency = (updatePacket.GetPing() / 2000.0f) + (Network.Ping / 2000.0f);
            // Update exponentially weighted moving average with the new observation
            info.AvgLatency = Mathf.Lerp(info.AvgLatency, latency, 0.1f);
            info.Latency = latency;
        }

        if (deliveryMethod == DeliveryMethod.Unreliable && !Network.IsHelloSequenceCompleted(updatePacket.sender))
        {
            Debug.LogWarning("Player " + updatePacket.sender + " hello sequence not yet completed, skipping update packet");
            return;
        }

        while (!netDataReader.EndOfData)
        {
            var id = netDataReader.GetInt();
            if (componentsById.TryGetValue(id, out var component))
            {
                if (component != null)
                {
                    component.Deserialize(netDataReader, updatePacket.sender);
                }
                else
                {
                    Debug.LogWarning("Unkown component id (" + id + "): whole update packet lost! deliveryMethod: " + deliveryMethod);
                    return;
                }
            }
            else
            {
                Debug.LogWarning("Unkown component id (" + id + "): whole update packet lost! deliveryMethod: " + deliveryMethod);
                return;
            }
        }
    }

    public void Reset()
    {
        Network.playerId = 0;
        networkComponents.Clear();
        nextFreeId = 1;
        foreach (var networkComponent in FindObjectsOfType<NetworkComponent>())
        {
            RegisterComponent(networkComponent);
        }
    }
    
    public Vector3 GetRandomSpawnPosition()
    {
        var spawnPoints = GameObject.FindGameObjectsWithTag("Respawn");
        if (spawnPoints.Length == 0)
        {
            Debug.LogError("No spawn points found");
            return Vector3.zero;
        }
        return spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Length)].transform.position;
    }

    public Vector3 GetPlayerSpawnPosition(byte playerId)
    {
        var spawnPoints = GameObject.FindGameObjectsWithTag("Respawn");
        if (spawnPoints.Length == 0)
        {
            Debug.LogError("No spawn points found");
            return Vector3.zero;
        }

        var ids = new List<byte>();
        foreach (var player in Players.Keys)
        {
            ids.Add(player);
        }

        ids.Remove(playerId);
        ids.Add(playerId);
        ids.Sort();
        var index = ids.IndexOf(playerId);
        if (index >= 0)
        {
            return spawnPoints[index % spawnPoints.Length].transform.position;
        }
        return Vector3.zero;
    }

    public void ResetPlayerToFreeSpawnPoint()
    {
        if (Players.TryGetValue(Network.playerId, out var playerObject))
        {
            playerObject.transform.position = GetPlayerSpawnPosition(Network.playerId);
        }
    }

    /// <summary>
    /// Instantiate a new network object.
    /// </summary>
    /// <param name="owner">The player that owns the object.</param>
    /// <param name="prefab">The Unity prefab from which the object is creted. The prefab must have a NetworkComponent on every 
    /// GameObject that must be networked.</param>
    /// <param name="position">The location in the 3D world where the object will be spawned. The position is not transmitted - it must be synchronized with a component.</param>
    /// <param name="rotation">The rotation of the created object. The rotation is not transmitted - it must be synchronized with a component.</param>
    /// <param name="flags">Flags to customize how the object is serialized.</param>
    /// <returns></returns>
    public GameObject Instantiate(
        byte owner, 
        GameObject prefab, 
        Vector3 position, 
        Quaternion rotation, 
        NetworkComponent parent = null,
        byte flags = 0,
        OnBeforeSerializeDelegate onBeforeSerialize = null,
        NetworkPrefabs.SerializeGenerated serializeParameters = null)
    {
        return Instantiate(owner, Network.Prefabs.GetPrefabId(prefab), position, rotation, parent, flags, onBeforeSerialize, serializeParameters);
    }

    public GameObject Instantiate(
        byte owner, 
        int prefabId, 
        Vector3 position, 
        Quaternion rotation, 
        NetworkComponent parent = null,
        byte flags = 0,
        OnBeforeSerializeDelegate onBeforeSerialize = null,
        NetworkPrefabs.SerializeGenerated serializeParameters = null)
    {
        componentDataWriter.Reset();

        GameObject createdObject;
        if (serializeParameters != null)
        {
            serializeParameters(componentDataWriter);
            componentDataReader.SetSource(componentDataWriter);
            createdObject = Network.Prefabs.InstantiatePrefab(prefabId, position, rotation, componentDataReader, parent != null ? parent.transform : null);
        }
        else
        {
            createdObject = Network.Prefabs.InstantiatePrefab(prefabId, position, rotation, parent != null ? parent.transform : null);
        }
        if (createdObject == null)
        {
            Debug.LogError("Failed to instantiate prefab: " + prefabId);
            return null;
        }

        if (onBeforeSerialize != null)
        {
            onBeforeSerialize(createdObject);
        }

        byte[] parameters = componentDataWriter.CopyData();
        
        componentDataWriter.Reset();

        // Assign the same ids that the network is using for us
        // so the prefab can be instantiated remotely
        var createdComponents = createdObject.GetComponentsInChildren<NetworkComponent>();
        foreach (var networkComponent in createdComponents)
        {
            networkComponent.id = NewId(Network.playerId);
            networkComponent.owner = owner;
            networkComponent.SerializeCreate(componentDataWriter);
            networkComponents.Add(networkComponent);
            componentsById[networkComponent.id] = networkComponent;
        }

        var createPacket = new CreateObjectPacket()
        {
            id = NewId(owner),
            owner = owner,
            parentId = parent != null ? parent.id : -1,
            prefab = prefabId,
            componentIds = createdComponents.Select(c => c.id).ToArray(),
            position = position,
            rotation = rotation,
            data = componentDataWriter.CopyData(),
            parameters = parameters,
            flags = flags
        };

        if (Network.IsLocalPlayer(owner) || owner == 0)
        {
            createdObjects.Add(createPacket);
        }

        Network.Send(createPacket, DeliveryMethod.ReliableOrdered);

        if (prefabId == Network.PlayerPrefabId && owner != 0)
        {
            SetPlayerObject(owner, createdObject);
        }

        return createdObject;
    }

    /// <summary>
    /// Destroy a network object and notify the peers.
    /// </summary>
    /// <remarks>
    /// This process ensures that the network components in this player's current scene always contains
    /// data necessary to instantiate remote game objects that exist on remote peers. Without this synchronization, 
    /// new players joining a multiplayer game would start with a stale scene containing who game objects.
    /// </remarks>
    /// <param name="networkObject">The game object to be destroyed along with connected network components.</param>
    public void DestroyNetworkObject(GameObject networkObject)
    {
        var components = networkObject.GetComponentsInChildren<NetworkComponent>();
        if (components.Length == 0)
        {
            Debug.LogWarning("Unable to destroy object with no components");
            return;  // Not a network object
        }

        var componentIds = new int[components.Length];
        var index = 0;

        foreach (var networkComponent in components)
        {
            networkComponents.Remove(networkComponent);
            componentsById.Remove(networkComponent.id);
            componentIds[index++] = networkComponent.id;
        }

        Destroy(networkObject);

        var id = 0;

        // Remove the local created packet and send network destroy packet.
        foreach (var createPacket in createdObjects)
        {
            var match = false;
            for (var i = 0; i < componentIds.Length; ++i)
            {
                if (Array.IndexOf(createPacket.componentIds, componentIds[i]) != -1)
                {
                    match = true;
                    break;
                }
            }

            if (match)
            {
                id = createPacket.id;
                createdObjects.Remove(createPacket);
                break;
            }
        }

        Network.Send(new DestroyObjectPacket
        {
            id = id,
            componentIds = componentIds,
        }, DeliveryMethod.ReliableOrdered);
    }

    public void RegisterComponent(NetworkComponent networkComponent)
    {
        if (networkComponents.Contains(networkComponent))
        {
            return;
        }

        networkComponent.id = NewId(networkComponent.owner);
        networkComponents.Add(networkComponent);
        componentsById[networkComponent.id] = networkComponent;
    }

    public void SetOwner(byte owner)
    {
        foreach (var component in networkComponents)
        {
            if (component.allowOwnershipTransfer)
            {
                component.owner = owner;
            }
        }
    }

    public void Activate()
    {
        Debug.Log("Activate");
        foreach (var networkComponent in networkComponents)
        {
            networkComponent.gameObject.SetActive(true);
        }
    }

    public void SessionReady(long timestamp)
    {
        sessionReady?.Invoke(timestamp);
    }

    public void SessionUpdated(string[] ids)
    {
        sessionUpdated?.Invoke(ids);
    }

    public void SendOwnedToPeer(NetPeer peer)
    {
        foreach (var createPacket in createdObjects)
        {
            // Serialize the most up-to-date data
            netDataWriter.Reset();
            var found = true;
            foreach (var netCompId in createPacket.componentIds)
            {
                if (!componentsById.TryGetValue(netCompId, out var component))
                {
                    Debug.LogError("Owned network component " + netCompId + " not found");
                    found = false;
                    break;
                }

                component.SerializeCreate(netDataWriter);
            }
            if (!found)
            {
                continue;
            }
            createPacket.data = netDataWriter.CopyData();

            // Sending this packet through the peer (not the client object) allows the packet to be sent before the hello completes
            peer.Send(Network.Write(createPacket), DeliveryMethod.ReliableOrdered);
        }

        // This data is sent every tick, but we want to send here as well so the peer has the latest data
        SendUpdateForChannel(DeliveryMethod.ReliableOrdered, sendAll: true);
    }

    private void SendUpdateForChannel(DeliveryMethod channel, bool sendAll)
    {
        netDataWriter.Reset();
        foreach (var component in networkComponents)
        {
            if (component == null)
            {
                continue;
            }

            if (!component.gameObject.activeSelf)
            {
                continue;
            }

            if (!component.IsLocalPlayer)
            {
                continue;
            }

            if (sendAll || (component.preferredNetworkChannel == channel && component.networkBitsDirty != 0))
            {
                var posBefore = netDataWriter.Length;
                netDataWriter.Put(component.id);
                component.Serialize(netDataWriter);
                component.networkBitsDirty = 0;
                if (netDataWriter.Length == posBefore + sizeof(int))
                {
                    netDataWriter.SetPosition(netDataWriter.Length - sizeof(int));
                }
                else if (channel == DeliveryMethod.Unreliable)
                {
                    if (netDataWriter.Length >= 506)
                    {
                        Debug.Log("Update packet too big, can't send everything...");
                        netDataWriter.SetPosition(posBefore);
                        break;
                    }
                }
            }
        }

        if (netDataWriter.Length > 0)
        {
            updatePacket.Init(Network.playerId, Frame, Network.Ping, netDataWriter.CopyData());
            Network.Send(updatePacket, channel);
        }
    }

    /// <summary>
    /// Serialize data from synchonization components and send information about the network scene
    /// to peers.
    /// </summary>
    /// <remarks>
    /// Ping and frame are stored in the same int32 to save bandwidth.
    /// The ping is divided by 2, assuming a maximum ping of 500 the serialized value is 250.
    /// If the value is larger than 255 it is clamped, this should not use more than a few bits in 
    /// most circumstances.
    /// The frame is 24 bits - It wraps every ~25 hours at 60 fps.
    /// </remarks>
    public void SendUpdate()
    {
        // Update the local ping when the server is generating the current frame
        var info = GetPlayerNetworkInfo(Network.playerId);
        info.Ping = Network.Ping;

        // Advance estimated frame according to the current time
        foreach (var item in this.playerNetworkInfo.Values)
        {
            if (item.LastReceivedFrame > 0 || item == info)
            {   
                item.TimeAccum += Time.unscaledDeltaTime;

                while (item.TimeAccum >= Time.fixedUnscaledDeltaTime)
                {
                    item.TimeAccum -= Time.fixedUnscaledDeltaTime;
                    ++item.LocalEstimatedFrame;
                }
            }
        }

        SendUpdateForChannel(DeliveryMethod.Unreliable, sendAll: false);
        SendUpdateForChannel(DeliveryMethod.ReliableUnordered, sendAll: false);
        SendUpdateForChannel(DeliveryMethod.Sequenced, sendAll: false);
        SendUpdateForChannel(DeliveryMethod.ReliableOrdered, sendAll: false);
        SendUpdateForChannel(DeliveryMethod.ReliableSequenced, sendAll: false);
    }

    public void Update()
    {
        networkComponents.RemoveAll((networkComponent) => { return networkComponent == null; });
    }

    public string DebugNetworkStats()
    {
        var text = "";

        foreach (var item in this.playerNetworkInfo)
        {
            if (Players.ContainsKey(item.Key))
            {
                if (Players[item.Key] != null)
                {
                    text += item.Key + ": " + Players[item.Key].name;
                }
                else
                {
                    text += item.Key + ": DEAD";
                }
            }
            else
            {
                text += item.Key + ": DISCONNECTED";
            }

            text += (item.Key == Network.playerId ? " (me): " : ": ") + $"{item.Value.Ping}ms\n";
        }

        return text;
    }

    public string DebugText()
    {
        var text = "Player = " + Network.playerId + "\n";
        text += "Next Free Id = " + nextFreeId + "\n";
        foreach (var component in networkComponents)
        {
            if (component == null)
            {
                continue;
            }
            text += component.GetType() + " " + component.id + " (" + component.owner + ")    " + component.gameObject.name + "\n";
        }

        return text;
    }

    public void OnValidate()
    {
        Reset();
    }

    private class CreateObjectPacket
    {
        public int id { get; set; }
        public byte owner { get; set; }
        public int parentId { get; set; }
        public int prefab { get; set; }
        public int[] componentIds { get; set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }
        public byte[] data { get; set; }
        public byte[] parameters { get; set; }
        public byte flags { get; set; }

        public bool HasFlag(GameObjectFlag flag)
        {
            return (flags & (byte)flag) > 0;
        }
    }

    private class DestroyObjectPacket
    {
        public int id { get; set; }
        public int[] componentIds { get; set; }
    }

    private class SceneUpdatePacket
    {
        // Upper 8 bits: ping / 2, lower 24 bits: frame
        public uint header { get; set; }
        public byte sender { get; set; }
        public byte[] data { get; set; }

        public int GetPing()
        {
            return 2 * (int)((header >> 24) & 0xff);
        }

        public uint GetFrame()
        {
            return header & 0x00ffffff;
        }

        public void Init(byte packetSender, uint packetFrame, int packetPing, byte[] packetData)
        {
            sender = packetSender;
            var halfPing = (byte)(packetPing / 2 < 255 ? packetPing / 2 : 255);
            header = ((uint)halfPing << 24) | (packetFrame & 0x00ffffff);
            data = packetData;
        }
    }

}
