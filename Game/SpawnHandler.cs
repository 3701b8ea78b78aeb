/*
 * Puts a vehicle into a ghost state on start or on request. Every collider under the root moves to
 * the phasing layer and ghostModeStart fires. After an optional minimum delay, the coroutine
 * checks each frame until a sphere around the body touches no collider from another root. It then
 * restores the remembered layers and fires ghostModeEnd. Start must run before BeginGhost, because
 * it caches the root, body and sphere radius that the coroutine and the overlap check read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SpawnHandler : MonoBehaviour
{
    public float minInvulnerability = 2;
    public string ghostLayer = "PhasingVehicle";
    public string[] ignoreLayers;
    public bool triggerOnStart = true;

    public UnityEvent ghostModeStart;
    public UnityEvent ghostModeEnd;
    Dictionary<Collider, int> originalLayers = new Dictionary<Collider, int>();
    /// <summary>
    /// By default the mask excludes only layer 10; Start replaces it when ignoreLayers has entries.
    /// </summary>
    int groundMask = ~(1 << 10);
    GameObject root;
    GameObject body;
    float detectDistance;


    void Start()
    {
        if (ignoreLayers.Length > 0)
            groundMask = ~LayerMask.GetMask(ignoreLayers);

        root = transform.root.gameObject;
        // The sphere centres on the first Rigidbody under the root, or on the root itself when
        // there is none.
        var rigidbody = root.GetComponentInChildren<Rigidbody>();
        if (rigidbody == null)
            body = root;
        else
            body = rigidbody.gameObject;

        // Bounds start as a zero-size box at the body and grow to cover every collider. Example: a
        // centred 4x2x6 box gives extents 2,1,3 and a radius of about 3.74.
        Bounds bounds = new Bounds(body.transform.position, Vector3.zero);
        foreach (var col in root.GetComponentsInChildren<Collider>())
        {
            bounds.Encapsulate(col.bounds);
        }
        detectDistance = bounds.extents.magnitude;

        if (triggerOnStart)
            BeginGhost();
    }

    //Change layer until we stop overlapping
    public void BeginGhost(float minDuration = -1)
    {
        // Any negative argument, including the default -1, falls back to minInvulnerability. Zero
        // is kept and skips the timed wait.
        if (minDuration >= 0)
            StartCoroutine(Invulnerability(minDuration));
        else
            StartCoroutine(Invulnerability(minInvulnerability));
    }
    IEnumerator Invulnerability(float minDuration)
    {
        //turn on invulnerable
        foreach (var col in root.GetComponentsInChildren<Collider>())
        {
            // Remembers each collider's layer so it can be restored after phasing; colliders added
            // during the phase are not restored, and one already phasing keeps its remembered layer.
            if (col.gameObject.layer != LayerMask.NameToLayer(ghostLayer))
                originalLayers[col] = col.gameObject.layer;
            col.gameObject.layer = LayerMask.NameToLayer(ghostLayer);
        }

        ghostModeStart?.Invoke();

        if(minDuration > 0)
            yield return new WaitForSeconds(minDuration);

        //wait.. until you dont overlap
        while (FindOverlaps())
            yield return null;

        //turn off invulnerable
        foreach (var col in root.GetComponentsInChildren<Collider>())
        {
            if(originalLayers.ContainsKey(col))
                col.gameObject.layer = originalLayers[col];
        }

        ghostModeEnd?.Invoke();
    }
    bool FindOverlaps()
    {
        bool overlapping = false;
        foreach (var collider in Physics.OverlapSphere(body.transform.position, detectDistance, groundMask))
        {
            // Colliders sharing this root are the vehicle's own parts and do not count.
            if (collider.transform.root != transform.root)
            {
                overlapping = true;
                break;
            }
        }
        return overlapping;
    }
    void OnDrawGizmosSelected()
    {
        // Recomputes the radius the same way Start does, so the editor can draw the sphere without
        // the cached fields.
        var body = transform.root.gameObject.GetComponentInChildren<Rigidbody>().transform;
        Vector3 center = body.position;
        Bounds bounds = new Bounds(center, Vector3.zero);
        foreach (var col in transform.root.GetComponentsInChildren<Collider>())
        {
            bounds.Encapsulate(col.bounds);
        }
        float distance = bounds.extents.magnitude;

        Gizmos.DrawWireSphere(center, distance);
    }
}
