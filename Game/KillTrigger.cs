/*
 * Kills the local player's vehicle while any part of it is inside the trigger, on entry and on
 * every stay frame. The player respawns at the nearest listed point.
 */
using UnityEngine;

public class KillTrigger : MonoBehaviour {
    public GameObject[] respawns;

    void OnTriggerEnter(Collider other) {
        KillPlayer(other);
    }

    void OnTriggerStay(Collider other) {
        KillPlayer(other);
    }

    void KillPlayer(Collider other) {

        // Only the owning client acts; other peers leave remote players alone.
        NetworkComponent nc = other.attachedRigidbody.GetComponentInParent<NetworkComponent>();

        if (nc != null && nc.IsLocalPlayer) {
            TagGameMode.Instance.DestroyLocalPlayer(nc.owner, Vector3.up, FindClosestRespawn(other.attachedRigidbody.position), true, true);
        }
    }

    GameObject FindClosestRespawn(Vector3 position) {
        // The starting value of 100000 is a squared distance, so respawns farther than about 316
        // units are never picked and null is returned.
        float closestSqDist = 100000;
        GameObject closestRespawn = null;

        foreach(GameObject respawn in respawns) {
            float sqDist = (respawn.transform.position - position).sqrMagnitude;

            if (sqDist < closestSqDist) {
                closestSqDist = sqDist;
                closestRespawn = respawn;
            }
        }

        return closestRespawn;
    }
}
