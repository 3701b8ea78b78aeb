/*
 * Cuts model into pieces with EzySlice. The first cut is a plane through its position facing
 * forward; each half is then cut horizontally through its bounds centre, and cut faces use
 * crossSectionMaterial. Pieces gather under a reused "SlicedHull" sibling and get box colliders
 * and 200-mass rigidbodies on the "Particle" layer. The root is left inactive.
 */
using UnityEngine;
using EzySlice;

public class VehicleSlicer : MonoBehaviour
{
	public GameObject model;
	public Material crossSectionMaterial;
	private GameObject sliceRoot;

	void Slice()
	{
		Debug.Log("slice: " + model?.name);
		if (model != null)
		{
			sliceRoot = model.transform.parent.Find("SlicedHull")?.gameObject;
			if (sliceRoot == null)
			{
				sliceRoot = new GameObject("SlicedHull");
			}
			else
			{
				// Clearing an existing root skips the root itself, since GetComponentsInChildren
				// includes it.
				foreach (var item in sliceRoot.GetComponentsInChildren<Transform>())
				{
					if (item != sliceRoot.transform)
					{
						DestroyImmediate(item.gameObject);
					}
				}
			}
			sliceRoot.transform.parent = model.transform.parent;
			sliceRoot.transform.localPosition = Vector3.zero;

			foreach (var result in Slice(model, model.transform.position, Vector3.forward) ?? new GameObject[0])
			{
				// A half that is cut again is destroyed, leaving its two quarters; a half the
				// plane misses stays whole.
				if (Slice(result, result.GetComponent<Renderer>().bounds.center, Vector3.up) != null)
				{
					DestroyImmediate(result);
				}
			}
			
			for (int i = 0; i < sliceRoot.transform.childCount; i++)
			{
				var result = sliceRoot.transform.GetChild(i).gameObject;
				result.layer = LayerMask.NameToLayer("Particle");
				result.AddComponent<BoxCollider>();
				result.AddComponent<Rigidbody>().mass = 200;
				result.GetComponent<MeshRenderer>().receiveShadows = false;

			}

			sliceRoot.SetActive(false);
		}
	}

	private GameObject[] Slice(GameObject part, Vector3 position, Vector3 direction)
	{
		// A null result means the plane missed the mesh, so no hulls are created.
		var slices = part.Slice(position, direction);
		if (slices == null)
			return null;

		var parts = new GameObject[] { slices.CreateLowerHull(part, crossSectionMaterial), slices.CreateUpperHull(part, crossSectionMaterial) };
		parts[0].transform.parent = sliceRoot.transform;
		parts[0].transform.localPosition = Vector3.zero;

		parts[1].transform.parent = sliceRoot.transform;
		parts[1].transform.localPosition = Vector3.zero;
		return parts;
	}

	void OnDrawGizmos()
	{
	}
}
