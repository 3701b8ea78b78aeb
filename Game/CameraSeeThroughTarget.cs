/*
 * Swaps a model's renderers to a see-through material while something blocks the main camera's
 * view of a target collider, and puts the saved materials back once the view clears. When auto
 * tracking is on, Update box-casts from the camera toward the target and calls OnTargetHidden or
 * OnTargetVisible. Both methods are public, so other code can also call them. The hidden flag
 * makes each call act only when the state changes. OnTargetHidden fills the renderers and
 * originalMaterials arrays, and OnTargetVisible and OnDestroy read them back by matching index.
 */
using UnityEngine;
using System.Linq;

public class CameraSeeThroughTarget : MonoBehaviour
{
    public BoxCollider targetCollider;

    private Renderer [] renderers;
    /// <summary>
    /// Entry i holds the material that renderers[i] had before it was hidden.
    /// </summary>
    private Material [] originalMaterials;
    public Material hiddenMaterial;
    private bool hidden;

    public bool autoTrackVisibility = false;



	void OnDestroy ()
	{
		if (renderers != null)
		{
			for (int i = 0; i < renderers.Length; i++)
			{
				if (renderers [i] != null && originalMaterials [i] != null)
				{
					renderers [i].material = originalMaterials [i];
				}
			}
		}
	}

    void Update()
    {
        if (autoTrackVisibility)
        {
            Vector3 direction = targetCollider.transform.position - Camera.main.transform.position;
            RaycastHit hitInfo;
            // Half the collider size serves as the box's half extents, and the cast stops at the
            // target's distance. Only things between the camera and the target, or the target
            // itself, can be hit.
            if (Physics.BoxCast(Camera.main.transform.position, targetCollider.size * 0.5f, direction, out hitInfo, targetCollider.transform.rotation, direction.magnitude))
            {
                // Rigidbodies are compared, so a hit on any collider that shares the target's
                // rigidbody counts as visible.
                if (hitInfo.rigidbody != targetCollider.attachedRigidbody)
                {
                    OnTargetHidden();
                }
                else
                {
                    OnTargetVisible();
                }
            }
            else
            {
                OnTargetVisible();
            }
        }
    }

    public void OnTargetVisible()
    {
        if (hidden)
        {
            hidden = false;
            if (renderers != null)
            {
                for (int i = 0; i < renderers.Length; i++)
                {
                    if (renderers[i])
                    {
                        // This shared material is the copy made in OnTargetHidden, so it is
                        // destroyed before the saved original goes back.
                        Destroy(renderers[i].sharedMaterial);
                        renderers[i].material = originalMaterials[i];
                    }
                }
            }
        }
    }

    public void OnTargetHidden()
    {
        if (!hidden)
        {
            hidden = true;

            // Renderers are collected again on each hide, keeping only those whose material uses
            // the named shader. Reading r.material gives each renderer its own material instance.
            renderers = GetComponentsInChildren<Renderer>().Where(r => r.material.shader.name == "Custom/CarVertexColor").ToArray();
            // Resize keeps the existing entries and grows or shrinks the array to the new renderer
            // count.
            System.Array.Resize(ref originalMaterials, renderers.Length);

            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers [i])
                {
                    originalMaterials [i] = renderers [i].material;
                    // Each renderer gets a fresh copy of hiddenMaterial, which then takes the
                    // original's property values.
                    renderers [i].material = new Material(hiddenMaterial);
                    renderers [i].sharedMaterial.CopyPropertiesFromMaterial(originalMaterials [i]);
                }
            }
        }
    }

}
