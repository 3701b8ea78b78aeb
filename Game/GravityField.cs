/*
 * Runs a networked lift field that grows on its owner's vehicle model. Each frame while active, it
 * catches rigidbodies on captureMask within 20 units (other than the owner's), sets their drag and
 * pushes them up according to their height difference from the owner. When duration elapses, it
 * resets drag, shrinks the field and removes it. Duration travels in the create payload, so every
 * peer runs the same lifetime.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class GravityField : NetworkComponent
{
    public LayerMask captureMask;
    public AnimationCurve liftForce;
    public float gravityFieldDrag;
    public float growDuration;
    public float shrinkDuration;
    public float duration;

    const float scanRadius = 20;

    /// <summary>
    /// Bodies affected last frame; compared with overlapBodies to find which ones left the sphere.
    /// </summary>
    HashSet<Rigidbody> capturedBodies = new HashSet<Rigidbody>();
    HashSet<Rigidbody> overlapBodies = new HashSet<Rigidbody>();

    float lifeTime;
    bool fieldActive = true;

    public VehicleController ownerVehicle;

    public override void SerializeCreate(LiteNetLib.Utils.NetDataWriter writer) {
        base.SerializeCreate(writer);
        // Must be written after the base data and read back in the same position in
        // DeserializeCreate.
        writer.Put(duration);
    }

    public override void DeserializeCreate(LiteNetLib.Utils.NetDataReader reader) {
        base.DeserializeCreate(reader);
        duration = reader.GetFloat();
    }

    void Start() {
        // Requires the owner's player object to already be registered in Network.Scene.Players.
        ownerVehicle = Network.Scene.Players[owner].GetComponent<VehicleController>();

        transform.localScale = Vector3.zero;
        // Parenting to the "Model" child makes the field follow the vehicle.
        transform.parent = ownerVehicle.transform.Find("Model").transform;
        transform.localPosition = Vector3.zero;
        transform.DOScale(1, growDuration);
    }

    void EndEffect() {
        fieldActive = false;

        foreach(Rigidbody rb in capturedBodies) {
            if (rb != null) {
                // Drag is set to 0, not to whatever value the body had before capture.
                rb.drag = 0;
            }
        }

        transform.DOScale(0, shrinkDuration).OnComplete(()=> {
            DestroyField();
        });
    }

    void DestroyField() {
        // Only the owner's client removes the networked object; other peers only shrink their
        // copy.
        if (IsLocalPlayer) {
            Network.Scene.DestroyNetworkObject(gameObject);
        }
    }

    void OnDestroy() {
        foreach (Rigidbody rb in capturedBodies) {
            if (rb != null) {
                rb.drag = 0;
            }
        }

        capturedBodies.Clear();
    }

    public void Update() {

        if (fieldActive) {

            lifeTime += Time.deltaTime;

            if (lifeTime >= duration) {
                EndEffect();
                return;
            }

            // Cancels the rotation inherited from the parent, keeping the field world-aligned.
            transform.rotation = Quaternion.identity;

            overlapBodies.Clear();

            foreach (Collider collider in Physics.OverlapSphere(transform.position, scanRadius, captureMask)) {

                // Only colliders whose own object carries the Rigidbody are affected.
                Rigidbody rb = collider.gameObject.GetComponent<Rigidbody>();

                if(rb != null && rb != ownerVehicle.body) {
                    overlapBodies.Add(rb);

                    if (!capturedBodies.Contains(rb)) {
                        capturedBodies.Add(rb);
                    }

                    rb.drag = gravityFieldDrag;

                    float height = Mathf.Abs(rb.position.y - ownerVehicle.body.position.y);
                    float force = liftForce.Evaluate(height);

                    // Multiplying by mass turns the curve value into an acceleration, so heavy and
                    // light bodies rise alike at the same height difference.
                    rb.AddForce(force * rb.mass * Vector3.up);
                }
            }

            // Bodies that left the sphere this frame get drag 0 and are forgotten; destroyed ones
            // are only forgotten.
            foreach(Rigidbody rb in capturedBodies) {
                if (rb != null && !overlapBodies.Contains(rb)) {
                    rb.drag = 0;
                }
            }

            capturedBodies.RemoveWhere(x => !overlapBodies.Contains(x));
        }
    }
}
