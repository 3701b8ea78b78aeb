/*
 * A drop zone where the local player delivers the crown. When the local player's object enters
 * carrying a VehicleTag under its root, the zone destroys the tag's network object, awards drop
 * score, respawns the crown and shows a return message. It then sends the returning player id so
 * other clients, reading it in Deserialize, show the same message.
 */
using UnityEngine;
using LiteNetLib;
using LiteNetLib.Utils;

public class TagDropZone : NetworkComponent
{
    public ParticleSystem dropEffect;
    public string zoneName;
    public ScriptableEvent returnCrownEvent;
    public AudioSource returnSfx;

    byte returningPlayerId;


    void Start()
    {
        //This component is always owned by master client
        owner = Network.playerId;
    }

    void OnTriggerEnter(Collider other)
    {
        HandleTrigger(other);
    }
    public void HandleTrigger(Collider other)
    {
        NetworkComponent net = other.GetComponent<NetworkComponent>();
        // Only the local player's own object is handled here; returns by other players arrive
        // through Deserialize.
        if (net != null && net.IsLocalPlayer)
        {
            VehicleTag tag = other.transform.root.GetComponentInChildren<VehicleTag>();
            if (tag != null)
            {
                Network.Scene.DestroyNetworkObject(tag.gameObject);

                TagGameMode.Instance.AddScore(net.owner, TagGameMode.Instance.scoreForDrop);

                TagGameMode.Instance.SpawnTagObject(TagGameMode.Instance.GetCrownSpawnPosition(), true);

                ShowReturnMessage(net.owner);

                returningPlayerId = net.owner;
                // Marks the state dirty and claims ownership so Serialize writes returningPlayerId
                // after the base fields. Deserialize must read them in that same order.
                networkBitsDirty = 1;
                this.owner = Network.playerId;

                if (net.IsLocalHumanPlayer)
                    Analytics.Instance.LogCustomSingletonEvent("tag_capture", null);
            }
        }
    }

    public override void Serialize(NetDataWriter writer)
    {
        base.Serialize(writer);
        writer.Put(returningPlayerId);
    }

    public override void Deserialize(NetDataReader reader, byte sender)
    {
        base.Deserialize(reader, sender);
        byte playerId = reader.GetByte();
        ShowReturnMessage(playerId);
    }
    void ShowReturnMessage(byte playerId)
    {
        var player = TagGameMode.Instance.Match.GetPlayer(playerId);
        if (player != null)
        {
            if (player.playerId == Network.playerId)
            {
                TagGameMode.Instance.ShowMessage("You returned the crown!");
                returnCrownEvent.Invoke();
                returnSfx.Play();
            }
            else
                TagGameMode.Instance.ShowMessage($"{player.name} returned the crown!");

            if (dropEffect != null)
                dropEffect.Play(true);
        }
        // Fires even when the player id matches no one in the match.
        TagGameMode.Instance.tagReturnedEvent.Invoke();
    }
}
