/*
 * Does the same dirty-mask sync as the 3D body, but for a Rigidbody2D: rotation and angular
 * velocity are single floats, fields are written without compression, and there is no creation
 * payload. The owner checks every sendDelay fixed steps, and a sleeping body flags nothing. On
 * receipt, ApplyNetworkState changes only the fields the message carried. It extrapolates position
 * and rotation by at most 0.05 s and adjusts SyncTransform error offsets only for the fields it
 * moved.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LiteNetLib.Utils;

[RequireComponent(typeof(Rigidbody2D))]
public class NetworkBody2D : NetworkComponent
{
    /// <summary>
    /// Rotation and angular velocity are scalars, as Rigidbody2D uses degrees and degrees per
    /// second.
    /// </summary>
    private class BodyState
    {
        public byte dirtyBits;
        public Vector2 position;
        public float rotation;
        public Vector2 velocity;
        public float angularVelocity;
    }

    private enum BodyDirtyBits : byte
    {
        Position        = 1 << 0,
        Rotation        = 1 << 1,
        Velocity        = 1 << 2,
        AngularVelocity = 1 << 3,
    }

    private int framesUntilSend;
    private uint lastAppliedFrame;

    /// <summary>
    /// Fixed steps between dirty checks on the owner.
    /// </summary>
    private const int sendDelay = 12;
    private Rigidbody2D myBody;

    private List<BodyState> stateBuffer = new List<BodyState>();
    private BodyState lastNetworkState = new BodyState();
    private SyncTransform[] smoothTransforms;

    public override void Serialize(NetDataWriter writer)
    {
        // Same mask handling as the 3D body: the low 8 bits of networkBitsDirty, with each flagged
        // field stored as the new baseline.
        lastNetworkState.dirtyBits = (byte)networkBitsDirty;
        writer.Put(lastNetworkState.dirtyBits);
        if ((networkBitsDirty & (byte)BodyDirtyBits.Position) != 0)
        {
            writer.Put(myBody.position);
            lastNetworkState.position = myBody.position;
        }
        if ((networkBitsDirty & (byte)BodyDirtyBits.Rotation) != 0)
        {
            writer.Put(myBody.rotation);
            lastNetworkState.rotation = myBody.rotation;
        }
        if ((networkBitsDirty & (byte)BodyDirtyBits.Velocity) != 0)
        {
            writer.Put(myBody.velocity);
            lastNetworkState.velocity = myBody.velocity;
        }
        if ((networkBitsDirty & (byte)BodyDirtyBits.AngularVelocity) != 0)
        {
            writer.Put(myBody.angularVelocity);
            lastNetworkState.angularVelocity = myBody.angularVelocity;
        }

        lastAppliedFrame = Network.Scene.Frame;
    }

    public override void Deserialize(NetDataReader reader, byte sender)
    {
        // Reads the mask, then the present fields in Serialize's order; absent fields come from
        // the baseline.
        var newState = new BodyState {dirtyBits = reader.GetByte()};

        newState.position        = ((newState.dirtyBits & (byte)BodyDirtyBits.Position) != 0) ? reader.GetVector2() : lastNetworkState.position;
        newState.rotation        = ((newState.dirtyBits & (byte)BodyDirtyBits.Rotation) != 0) ? reader.GetFloat()   : lastNetworkState.rotation;
        newState.velocity        = ((newState.dirtyBits & (byte)BodyDirtyBits.Velocity) != 0) ? reader.GetVector2() : lastNetworkState.velocity;
        newState.angularVelocity = ((newState.dirtyBits & (byte)BodyDirtyBits.AngularVelocity) != 0) ? reader.GetFloat()   : lastNetworkState.angularVelocity;

        // Ownership changes before the check below, so NetworkInfo, which is keyed by owner, then
        // refers to the sender.
        if (owner != sender && allowOwnershipTransfer)
        {
            owner = sender;
            lastAppliedFrame = 0;
        }

        // Applies only a frame strictly newer than the last applied one.
        if (NetworkInfo.LastReceivedFrame > lastAppliedFrame)
        {
            lastAppliedFrame = NetworkInfo.LastReceivedFrame;
            lastNetworkState = newState;
            ApplyNetworkState();
        }
    }

    public void FixedUpdate()
    {
        // Keeps counting down on non-owners, so a new owner checks at once.
        framesUntilSend--;
        if (IsLocalPlayer && framesUntilSend <= 0)
        {
            framesUntilSend = sendDelay;
            networkBitsDirty = GetDirtyBits(lastNetworkState, myBody);
        }
    }

    void Start()
    {
        myBody = GetComponent<Rigidbody2D>();
        if (Network.EnableSmoothing)
        {
            // Picks smoothers under the root whose targetBody is this body.
            smoothTransforms = transform.root.GetComponentsInChildren<SyncTransform>(true).Where(arg => arg.targetBody == myBody).ToArray();
        }
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (allowOwnershipTransfer)
        {
            var otherBody = collision.gameObject.GetComponentInParent<NetworkBody2D>();
            // Claims ownership only for the local player, when a locally owned body hits this one.
            if (otherBody != null && otherBody.owner == Network.playerId && otherBody.owner != owner)
            {
                owner = otherBody.owner;
                networkBitsDirty = ~0U;
                framesUntilSend = 0;
            }
        }
    }

    void ApplyNetworkState()
    {
        // Extrapolation time is packet age capped at 0.05 s.
        var limit = Mathf.Min(NetworkInfo.EstimatedLastPacketAge, 0.05f);

        if (smoothTransforms != null)
        {
            for (int i = 0; i < smoothTransforms.Length; i++)
            {
                var smooth = smoothTransforms[i];

                // Error is added only for carried fields, leaving smoothing of uncorrected fields
                // untouched; targetBody is this body, due to the filter in Start.
                if ((lastNetworkState.dirtyBits & (byte)BodyDirtyBits.Position) != 0)
                {
                    smooth.positionError += new Vector3(smooth.targetBody.position.x, smooth.targetBody.position.y, 0);
                }
                if ((lastNetworkState.dirtyBits & (byte)BodyDirtyBits.Rotation) != 0)
                {
                    smooth.rotationError += smooth.targetBody.rotation;
                }
            }
        }

        if ((lastNetworkState.dirtyBits & (byte)BodyDirtyBits.Velocity) != 0)
        {
            // Velocities are set before the pose, so extrapolation uses the received velocity when
            // sent and the body's own velocity otherwise.
            myBody.velocity = lastNetworkState.velocity;
        }
        if ((lastNetworkState.dirtyBits & (byte)BodyDirtyBits.AngularVelocity) != 0)
        {
            myBody.angularVelocity = lastNetworkState.angularVelocity;
        }

        if ((lastNetworkState.dirtyBits & (byte)BodyDirtyBits.Position) != 0)
        {
            // E.g. received (1,2), velocity (4,0), limit 0.05 gives (1.2,2).
            myBody.position = lastNetworkState.position + myBody.velocity * limit;
        }
        if ((lastNetworkState.dirtyBits & (byte)BodyDirtyBits.Rotation) != 0)
        {
            // E.g. 30° + 90°/s × 0.05 s = 34.5°.
            myBody.rotation = lastNetworkState.rotation + myBody.angularVelocity * limit;
        }

        // Copies x and y to the transform at once and keeps its own z.
        transform.position = new Vector3(myBody.position.x, myBody.position.y, transform.position.z);

        if (smoothTransforms != null)
        {
            foreach (var smooth in smoothTransforms)
            {
                if ((lastNetworkState.dirtyBits & (byte)BodyDirtyBits.Position) != 0)
                {
                    smooth.positionError -= new Vector3(myBody.position.x, myBody.position.y, 0);
                }

                if ((lastNetworkState.dirtyBits & (byte)BodyDirtyBits.Rotation) != 0)
                {
                    // Scalar error becomes old minus new degrees.
                    smooth.rotationError -= myBody.rotation;
                }
            }
        }
    }

    private byte GetDirtyBits(BodyState state, Rigidbody2D body)
    {
        // A sleeping body reports no changes, even if it differs from the baseline.
        if (!body.IsAwake())
        {
            return 0;
        }

        byte result = 0;

        if ((state.position - body.position).sqrMagnitude > 0.2f * 0.2f)
        {
            result |= (byte)BodyDirtyBits.Position;
        }

        // Raw degree values are compared with no wrap-around.
        if (Mathf.Abs(state.rotation - body.rotation) > 0.5f)
        {
            result |= (byte)BodyDirtyBits.Rotation;
        }

        if ((state.velocity - body.velocity).sqrMagnitude > 0.2f * 0.2f)
        {
            result |= (byte)BodyDirtyBits.Velocity;
        }

        // Absolute difference in degrees per second, not squared as in the 3D version.
        if (Mathf.Abs(state.angularVelocity - body.angularVelocity) > 0.5f)
        {
            result |= (byte)BodyDirtyBits.AngularVelocity;
        }

        return result;
    }
}
