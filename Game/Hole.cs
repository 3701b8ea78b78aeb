/*
 * Makes any body entering the trigger fall under gravity with collisions off, and sets both drags
 * to 0.9.
 */
using UnityEngine;

public class Hole : MonoBehaviour {
    private void OnTriggerEnter(Collider other) {
        other.attachedRigidbody.useGravity = true;
        other.attachedRigidbody.detectCollisions = false;
        other.attachedRigidbody.drag = 0.9f;
        other.attachedRigidbody.angularDrag = 0.9f;
    }
}
