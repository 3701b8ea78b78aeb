/*
 * Adds drag to each rigidbody entering the trigger and subtracts the same amount when it leaves.
 */
using System.Collections.Generic;
using UnityEngine;

public class SurfaceTrigger : MonoBehaviour
{
    public float linearDrag;
    public float angularDrag;

    List<Rigidbody> bodies = new List<Rigidbody>();

    void OnTriggerEnter(Collider other)
    {
        // The list counts each rigidbody once, so a body with several colliders gains the drag
        // once and loses it on its first collider's exit.
        if (other.attachedRigidbody == null || bodies.Contains(other.attachedRigidbody))
            return;

        bodies.Add(other.attachedRigidbody);
        other.attachedRigidbody.drag += linearDrag;
        other.attachedRigidbody.angularDrag += angularDrag;
    }
    void OnTriggerExit(Collider other)
    {
        if (other.attachedRigidbody == null || !bodies.Contains(other.attachedRigidbody))
            return;

        bodies.Remove(other.attachedRigidbody);
        other.attachedRigidbody.drag -= linearDrag;
        other.attachedRigidbody.angularDrag -= angularDrag;
    }
}
