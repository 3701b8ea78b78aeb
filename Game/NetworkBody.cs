/*
 * Keeps a Rigidbody in step across the network. On the owning peer, FixedUpdate runs a dirty check
 * every sendDelay fixed steps and stores in networkBitsDirty a mask of the fields that moved past
 * a threshold from the last sent state. Serialize writes that mask byte, then only the flagged
 * fields, and records them in lastNetworkState. On other peers, Deserialize fills unsent fields
 * from lastNetworkState, may hand over ownership, and applies only states newer than
 * lastAppliedFrame. ApplyNetworkState extrapolates by packet age, sweeps the body toward the
 * prediction, and shifts SyncTransform error offsets so the jump is hidden visually.
 */
using System.Linq;
using LiteNetLib.Utils;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class NetworkBody : NetworkComponent
{
    /// <summary>
    /// Snapshot of one message; dirtyBits records which fields that message actually carried.
    /// </summary>
    private class BodyState
    {
        public byte dirtyBits;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 velocity;
        public Vector3 angularVelocity;
    }

    private enum BodyDirtyBits : byte
    {
        Position        = 1 << 0,
        Rotation        = 1 << 1,
        Velocity        = 1 << 2,
        AngularVelocity = 1 << 3,
    }

    /// <summary>
    /// Fixed steps between dirty checks on the owner; at a 0.02 s fixed step that is 0.4 s.
    /// </summary>
    private const int sendDelay = 20;
    private int framesUntilSend;
    /// <summary>
    /// Frame stamp of the newest state sent or applied; any incoming state that is not strictly
    /// newer is dropped.
    /// </summary>
    private uint lastAppliedFrame;

    /// <summary>
    /// Shared baseline: the sender diffs against it, and the receiver copies unsent fields from it.
    /// </summary>
    private BodyState lastNetworkState = new BodyState();
    private SyncTransform[] smoothTransforms;

    [System.NonSerialized]
    public Rigidbody myBody;

    public override void SerializeCreate(NetDataWriter writer)
    {
        base.SerializeCreate(writer);
        // Creation payload is pose only; DeserializeCreate must read position then rotation in
        // this order.
        writer.PutCompressed(myBody.position);
        writer.PutNormalized(myBody.rotation);
    }

    public override void DeserializeCreate(NetDataReader reader)
    {
        base.DeserializeCreate(reader);
        // Writes both the transform and the body so they agree at once.
        transform.position = myBody.position = reader.GetCompressedVector3();
        transform.rotation = myBody.rotation = reader.GetNormalizedQuaternion();
    }

    public override void Serialize(NetDataWriter writer)
    {
        base.Serialize(writer);
        // The byte cast keeps the low 8 bits of the mask, so the ~0U set on collision becomes 0xFF
        // and flags all four fields.
        lastNetworkState.dirtyBits = (byte) networkBitsDirty;
        // The mask goes first so Deserialize knows which fields follow; the field order here must
        // match its read order.
        writer.Put(lastNetworkState.dirtyBits);
        if ((networkBitsDirty & (byte)BodyDirtyBits.Position) != 0)
        {
            writer.PutCompressed(myBody.position);
            lastNetworkState.position = myBody.position;
        }
        if ((networkBitsDirty & (byte)BodyDirtyBits.Rotation) != 0)
        {
            writer.PutNormalized(myBody.rotation);
            lastNetworkState.rotation = myBody.rotation;
        }
        if ((networkBitsDirty & (byte)BodyDirtyBits.Velocity) != 0)
        {
            writer.PutCompressed(myBody.velocity);
            lastNetworkState.velocity = myBody.velocity;
        }
        if ((networkBitsDirty & (byte)BodyDirtyBits.AngularVelocity) != 0)
        {
            writer.PutCompressed(myBody.angularVelocity);
            lastNetworkState.angularVelocity = myBody.angularVelocity;
        }

        // Records the local frame of this send, which Deserialize later compares incoming frames
        // against.
        lastAppliedFrame = Network.Scene.Frame;
    }

    public override void Deserialize(NetDataReader reader, byte sender)
    {
        base.Deserialize(reader, sender);

        // Supplies the sender's last received frame and its packet-age estimate, both used below.
        var info = Network.Scene.GetPlayerNetworkInfo(sender);

        var newState = new BodyState
        {
            dirtyBits = reader.GetByte(),
        };

        // Fields missing from the mask keep the previous values; e.g. mask 0b0101 reads position
        // then velocity and copies rotation and angular velocity from lastNetworkState.
        newState.position        = ((newState.dirtyBits & (byte)BodyDirtyBits.Position) != 0) ? reader.GetCompressedVector3() : lastNetworkState.position;
        newState.rotation        = ((newState.dirtyBits & (byte)BodyDirtyBits.Rotation) != 0) ? reader.GetNormalizedQuaternion() : lastNetworkState.rotation;
        newState.velocity        = ((newState.dirtyBits & (byte)BodyDirtyBits.Velocity) != 0) ? reader.GetCompressedVector3() : lastNetworkState.velocity;
        newState.angularVelocity = ((newState.dirtyBits & (byte)BodyDirtyBits.AngularVelocity) != 0) ? reader.GetCompressedVector3() : lastNetworkState.angularVelocity;

        // When transfer is allowed, a sender other than the current owner takes over; zeroing
        // lastAppliedFrame lets that owner's first state pass the freshness check.
        if (owner != sender && allowOwnershipTransfer)
        {
            owner = sender;
            lastAppliedFrame = 0;
        }

        // Only a strictly newer frame replaces the baseline and moves the body, so duplicates and
        // reordered old states are ignored.
        if (info.LastReceivedFrame > lastAppliedFrame)
        {
            lastAppliedFrame = info.LastReceivedFrame;
            lastNetworkState = newState;
            ApplyNetworkState(info);
        }
    }

    void Awake()
    {
        myBody = GetComponent<Rigidbody>();
    }

    void Start()
    {
        if (Network.EnableSmoothing)
        {
            // Searches the whole hierarchy under the root, inactive objects included, for
            // smoothers whose target is this body's transform.
            smoothTransforms = transform.root.GetComponentsInChildren<SyncTransform>(true).Where(arg => arg.target == myBody.transform).ToArray();
        }
    }

    public void FixedUpdate()
    {
        // Counts down on every peer but resets only on the owner, so a peer that gains ownership
        // is already at or below zero and checks on its next step.
        framesUntilSend--;
        if (IsLocalPlayer && framesUntilSend <= 0)
        {
            framesUntilSend = sendDelay;
            // Assigns rather than ORs, so the mask reflects only the current difference from the
            // last sent state.
            networkBitsDirty = GetDirtyBits(lastNetworkState, myBody);
        }
    }

    void Update()
    {
        
    }

    public void OnCollisionEnter(Collision collision)
    {
        if (allowOwnershipTransfer)
        {
            var otherBody = collision.gameObject.GetComponentInParent<NetworkBody>();
            // Only the local peer claims: the other body must be owned locally by a different
            // owner than this one.
            if (otherBody != null && otherBody.owner == Network.playerId && otherBody.owner != owner)
            {
                owner = otherBody.owner;
                // Flags every field and zeroes the countdown so the next FixedUpdate runs its
                // check immediately.
                networkBitsDirty = ~0U;
                framesUntilSend = 0;
            }
        }
    }

    void ApplyNetworkState(PlayerNetworkInfo networkInfo)
    {
        if (smoothTransforms != null)
        {
            for (int i = 0; i < smoothTransforms.Length; i++)
            {
                var smooth = smoothTransforms[i];

                // Adds the pre-correction pose to the error; after the move the new pose is
                // removed, leaving old minus new so the visual stays put.
                smooth.positionError     += myBody.position;
                smooth.rotationError3D   =  myBody.rotation * smooth.rotationError3D;
            }
        }
        
        // Extrapolation time in seconds: packet age capped by Network.MaxPredictionTime; e.g. age
        // 0.08 with a cap of 0.05 gives 0.05.
        var limit = Mathf.Min(networkInfo.EstimatedLastPacketAge, Network.MaxPredictionTime);

        // The incoming mask is now lastNetworkState.dirtyBits; fields it carried come from the
        // message, and the others keep the body's own simulated values.
        var predictedState = new BodyState
        {
            position        = ((lastNetworkState.dirtyBits & (byte)BodyDirtyBits.Position) != 0) ? lastNetworkState.position : myBody.position,
            rotation        = ((lastNetworkState.dirtyBits & (byte)BodyDirtyBits.Rotation) != 0) ? lastNetworkState.rotation : myBody.rotation,
            velocity        = ((lastNetworkState.dirtyBits & (byte)BodyDirtyBits.Velocity) != 0) ? lastNetworkState.velocity : myBody.velocity,
            angularVelocity = ((lastNetworkState.dirtyBits & (byte)BodyDirtyBits.AngularVelocity) != 0) ? lastNetworkState.angularVelocity : myBody.angularVelocity,
        };


        var oldVelocity = predictedState.velocity;
        myBody.velocity = predictedState.velocity;
        myBody.angularVelocity = predictedState.angularVelocity;
        // Turns by |ω| × Rad2Deg × limit degrees about the spin axis; e.g. 2 rad/s for 0.05 s
        // gives about 5.73°.
        myBody.rotation = Quaternion.AngleAxis(myBody.angularVelocity.magnitude * Mathf.Rad2Deg * limit, myBody.angularVelocity.normalized) * predictedState.rotation;

        // Offset from the current position to the received position plus velocity × limit; e.g.
        // (0,0,0) + (4,0,0)·0.05 − (0.1,0,0) = (0.1,0,0).
        var pushVector = predictedState.position + oldVelocity * limit - myBody.position;
        var magnitude = pushVector.magnitude;
        var direction = pushVector.normalized;
        RaycastHit sweepHit;
        // SweepTest stops the move at the first collider along the path; without a hit, the full
        // offset is applied.
        if (myBody.SweepTest(direction, out sweepHit, magnitude))
        {
            myBody.position += sweepHit.distance * direction;
        }
        else
        {
            myBody.position += pushVector;
        }

        if (smoothTransforms != null)
        {
            foreach (var smooth in smoothTransforms)
            {
                smooth.positionError  -= myBody.position;

                // Beyond about 5.48 units of error (squared 30), smoothing is dropped and the
                // visual snaps to the body.
                if (smooth.positionError.sqrMagnitude > 30f)
                {
                    smooth.positionError  = Vector3.zero;
                    smooth.rotationError3D = Quaternion.identity;
                }
                else
                {
                    smooth.rotationError3D = Quaternion.Inverse(myBody.rotation) * smooth.rotationError3D;  
                }
            }
        }
    }

    /// <summary>
    /// Thresholds: position 0.2 (squared 0.04), rotation 0.5°, velocity 0.2, and angular velocity
    /// squared 0.5 (about 0.707); e.g. a 0.3 move gives 0.09 &gt; 0.04 and sets Position.
    /// </summary>
    private byte GetDirtyBits(BodyState state, Rigidbody body)
    {
        byte result = 0;

        if ((state.position - body.position).sqrMagnitude > 0.2f*0.2f)
        {
            result |= (byte)BodyDirtyBits.Position;
        }

        if (Quaternion.Angle(state.rotation, body.rotation) > 0.5f)
        {
            result |= (byte)BodyDirtyBits.Rotation;
        }

        if ((state.velocity - body.velocity).sqrMagnitude > 0.2f * 0.2f)
        {
            result |= (byte)BodyDirtyBits.Velocity;
        }

        if ((state.angularVelocity - body.angularVelocity).sqrMagnitude > 0.5f)
        {
            result |= (byte)BodyDirtyBits.AngularVelocity;
        }

        return result;
    }
}
