/*
 * Runs a floating pointer for the local player's vehicle that aims at the nearest object with one
 * of two tags and hovers along that direction. A vehicle carrying a VehicleTag looks for
 * targetTagged objects; otherwise it looks for targetNotTagged ones. The pointer detaches into
 * world space on start and destroys itself once its vehicle is gone.
 */
using UnityEngine;

public class TargetIndicator : MonoBehaviour
{
    public string targetTagged = "Target";
    public string targetNotTagged = "Tag";
    public VehicleController vehicle;
    public float hoverDistRatio = 0.3f;
    public float minHoverDistance = 8.0f;
    public float maxHoverDistance = 16.0f;

    private GameObject target;
    private GameObject[] targets;
    private string currentTargetTag;
    private Renderer myRenderer;

    private void Start()
    {
        // Only the locally owned vehicle keeps its pointer; all other pointers are removed before
        // they are shown.
        if(vehicle.owner != Network.playerId)
        {
            Destroy(gameObject);
            return;
        }

        // Zeroing the local position first, then unparenting, leaves the pointer at the vehicle's
        // pivot in world space.
        transform.localPosition = Vector3.zero;
        transform.parent = null;
        myRenderer = GetComponentInChildren<Renderer>();
    }

    /// <summary>
    /// Scans the cached array for the entry nearest the vehicle body. The array is refetched only
    /// when target is gone or the tag changed, and destroyed entries compare equal to null and are
    /// skipped.
    /// </summary>
    private void PickClosestTarget(string targetTag)
    {
        // Cache a list of all the networked gameobjects with the given tag, but
        //  only reload the list if the tag changed since last frame
        if (target == null || targetTag != currentTargetTag)
        {
            targets = GameObject.FindGameObjectsWithTag(targetTag);
            currentTargetTag = targetTag;
        }

        // Closest
        float closestSqMag = float.MaxValue;
        foreach (GameObject t in targets)
        {
            if(t == null)
                continue;

            float magsq = (t.transform.position - vehicle.bodySyncTransform.transform.position).sqrMagnitude;
            if (magsq < closestSqMag)
            {
                closestSqMag = magsq;
                target = t;
            }
        }
    }

    private void Update()
    {
        if(Network.Scene == false) {
            return;
        }

        if(vehicle == null)
        {

            Destroy(gameObject);
            return;
        }

        if(vehicle.GetComponentInChildren<VehicleTag>() != null)
        {
            // A holder keeps its current pick until it disappears or loses the tag, whereas the
            // branch below re-picks the nearest every frame.
            if (target == null || target.tag != targetTagged)
            {
                PickClosestTarget(targetTagged);
            }
        }
        else
        {
            PickClosestTarget(targetNotTagged);
        }

        // Only show the indicator if there's a target that's not the parent's root
        myRenderer.gameObject.SetActive(target != null && target.transform.root != vehicle.transform.root);

        if (target == null)
        {
            return;
        }

        Vector3 toTarget = target.transform.position - vehicle.bodySyncTransform.transform.position;
        float distToTarg = toTarget.magnitude;
        {
            toTarget /= distToTarg;
            // The look rotation is skipped when the target is within 0.01 of the body.
            if(distToTarg > 0.01f)
                transform.rotation = Quaternion.LookRotation(toTarget, Vector3.up);
        }

        // Translate 
        this.transform.position = vehicle.bodySyncTransform.transform.position + toTarget * (minHoverDistance + Mathf.Clamp((distToTarg - minHoverDistance) * hoverDistRatio, 0.0f, maxHoverDistance - minHoverDistance));
    }
}
