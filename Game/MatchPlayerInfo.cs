/*
 * Defines one player's match entry and its network form. Deserialize must read the fields in the
 * exact order and types that Serialize writes them.
 */
using LiteNetLib.Utils;
using UnityEngine;

public class MatchPlayerInfo : INetSerializable
{
    /// <summary>
    /// Sent as a single byte, so the enum values must stay in byte range and in the same order on
    /// every peer.
    /// </summary>
    public enum ControllerType { Player, Bot };

    public byte playerId;
    public string name;
    public string avatar;
    public string vehicle;
    public string vehicleCustomization;
    public int score;
    public Color color;
    public ControllerType controller;
    /// <summary>
    /// Written last and read last; adding a field means changing both methods in step.
    /// </summary>
    public byte controllerPlayerId;

    public void Serialize(NetDataWriter writer)
    {
        writer.Put(playerId);
        writer.Put(name);
        writer.Put(avatar);
        writer.Put(vehicle);
        writer.Put(vehicleCustomization);
        writer.Put(score);
        NetworkUtils.PutColorRGB(writer, color);
        // Cast to byte here and cast back from that byte in Deserialize.
        writer.Put((byte)controller);
        writer.Put(controllerPlayerId);
    }

    public void Deserialize(NetDataReader reader)
    {
        playerId = reader.GetByte();
        name = reader.GetString();
        avatar = reader.GetString();
        vehicle = reader.GetString();
        vehicleCustomization = reader.GetString();
        score = reader.GetInt();
        color = NetworkUtils.GetColorRGB(reader);
        controller = (ControllerType)reader.GetByte();
        controllerPlayerId = reader.GetByte();
    }
}
