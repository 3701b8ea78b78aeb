/*
 * Syncs player input as a bitmask. SetControl updates local controls and, only when the value
 * shared with peers changes, remoteControls and the dirty mask. Serialize sends remoteControls,
 * then removes the commands consumed since the last send through HandleCommand. Deserialize
 * replaces controls with the received bits. Generic overloads convert enum or integer values
 * through IConvertible with invariant formatting.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using LiteNetLib.Utils;
using UnityEngine;

public class NetworkPlayer : NetworkComponent
{
    public NetworkPlayer()
    {
        // Controls use reliable ordered delivery, so each edge arrives once and in order.
        preferredNetworkChannel = LiteNetLib.DeliveryMethod.ReliableOrdered;
    }

    protected uint controls;
    private uint remoteControls;
    private uint localHandledCommands;

    public byte PlayerId { get { return owner; } }

    public override void Serialize(NetDataWriter writer)
    {
        writer.PutBits(remoteControls);
        // E.g. remote 0b110 with 0b010 handled leaves 0b100, so a consumed command is sent only
        // once.
        remoteControls &= ~localHandledCommands;
        localHandledCommands = 0;
    }

    public override void Deserialize(NetDataReader reader, byte sender)
    {
        // The receiving side overwrites all controls with the sender's mask.
        controls = reader.GetBits();
        if (allowOwnershipTransfer)
        {
            owner = sender;
        }
    }

    public virtual void Update()
    {
        
    }

    public void SetControl<T>(T control, bool @set) where T : struct, System.IConvertible
    {
        SetControl(control.ToUInt32(NumberFormatInfo.InvariantInfo), @set);
    }

    public void SetControl(uint control, bool set)
    {
        if (set)
        {
            controls |= control;
            // Marks bits dirty only on a real change, so repeated calls add nothing.
            if ((remoteControls & control) == 0)
            {
                remoteControls |= control;
                networkBitsDirty |= control;
            }
        }
        else if (!set)
        {
            controls &= ~control;
            if ((remoteControls & control) != 0)
            {
                networkBitsDirty |= control;
                remoteControls &= ~control;
            }
        }
    }

    public bool GetControl<T>(T control) where T : struct, System.IConvertible
    {
        return GetControl(control.ToUInt32(NumberFormatInfo.InvariantInfo));
    }

    public bool GetControl(uint control)
    {
        return (controls & control) != 0;
    }

    public bool HandleCommand<T>(T control) where T : struct, System.IConvertible
    {
        return HandleCommand(control.ToUInt32(NumberFormatInfo.InvariantInfo));
    }

    public bool HandleCommand(uint control)
    {
        // Reports whether the control was set, clears it locally, and queues it for removal from
        // remoteControls after the next send.
        bool res = (controls & control) != 0;
        localHandledCommands |= control;
        controls &= ~control;
        return res;
    }
}
