/*
 * Scales and centers each mesh below this object so that it fits inside the rectangle of its
 * RectTransform. Aspect is kept by using the smaller of the width and height ratios. FitChildren
 * runs from Start, which ExecuteInEditMode also lets run in the editor. A mesh directly under this
 * object is moved and scaled itself. Deeper meshes are grouped by parent, and the parent is fitted
 * to the largest mesh in its group. A first pass computes the values for each parent and a second
 * pass applies them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/* This code fits the child meshes of a gameobject into the rect of its RectTransform */
[ExecuteInEditMode]
public class ChildMeshFitter : MonoBehaviour
{
	void Start ()
	{
		FitChildren ();
    }

    private void Update()
    {
    }

    public void FitChildren ()
	{
		RectTransform rectTransform = transform as RectTransform;

		Dictionary< Transform, float > maxChildSize = new Dictionary< Transform, float >();
		Dictionary< Transform, float > scaleMultipliers = new Dictionary< Transform, float >();
		Dictionary< Transform, Vector3 > newPositions = new Dictionary< Transform, Vector3 >();

		MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();

		foreach ( MeshFilter meshFilter in meshFilters )
		{
			Bounds meshBounds = meshFilter.sharedMesh.bounds;

			Vector3[] v = new Vector3[4];
			rectTransform.GetLocalCorners(v);

			// GetLocalCorners returns bottom-left first and top-right third, so v[2] - v[0] gives
			// the rect's width and height in local units.
			Vector2 uiSize = v[2] - v[0];

			float scaleMultiplierX = uiSize.x / meshBounds.size.x;
			float scaleMultiplierY = uiSize.y / meshBounds.size.y;

			// Example: a 200x100 rect and a 4x1 mesh give ratios 50 and 100. The smaller, 50,
			// makes the mesh 200x50, so it fits both ways.
			float scaleMultiplier = Mathf.Min (scaleMultiplierX, scaleMultiplierY);

			// A negative ratio is made positive, so the scale never mirrors the mesh.
			if (scaleMultiplier < 0f)
			{
				scaleMultiplier = -scaleMultiplier;
			}

			// place the filter to the center if it's a direct child of this object
			if (meshFilter.transform.parent == transform)
			{
				meshFilter.transform.localScale = new Vector3(scaleMultiplier, scaleMultiplier, scaleMultiplier);
				// Offsetting by the scaled bounds center, turned into the child's orientation,
				// moves the mesh's center onto this object's origin.
				meshFilter.transform.localPosition = -meshFilter.transform.TransformDirection(meshBounds.center * scaleMultiplier);
			} 
			else // otherwise the scaling/position will be determined by the neighbors of this children group
			{
				Vector2 meshSize = meshFilter.transform.parent.InverseTransformVector(meshFilter.transform.TransformVector(meshBounds.size));

				float maxSize = 0f;
				// For a parent seen for the first time, TryGetValue leaves maxSize at 0, so its
				// first mesh with a nonzero size is taken.
				maxChildSize.TryGetValue(meshFilter.transform.parent, out maxSize);

				float currentSize = Mathf.Max(Mathf.Abs(meshSize.x), Mathf.Abs(meshSize.y));
				if (currentSize > maxSize)
				{
					// The mesh's own localScale.x is divided out because it multiplies with the
					// parent's scale. What remains is the scale the parent needs.
					scaleMultipliers[meshFilter.transform.parent] = scaleMultiplier / meshFilter.transform.localScale.x;
					maxChildSize [meshFilter.transform.parent] = currentSize;

					Vector2 meshCenter = meshFilter.transform.parent.InverseTransformPoint(meshFilter.transform.TransformPoint(meshFilter.sharedMesh.bounds.center));
					newPositions[meshFilter.transform.parent] = -meshFilter.transform.parent.TransformDirection(meshCenter * scaleMultiplier / meshFilter.transform.localScale.x);
				}
			}

		}

		foreach ( MeshFilter meshFilter in meshFilters )
		{
			if (meshFilter.transform.parent == transform)
				continue;
			
			// The lookup expects an entry, which exists when some mesh under that parent had a
			// size above zero.
			float scaleMultiplier = scaleMultipliers [meshFilter.transform.parent];
			
			// A parent with several meshes is set once per mesh, each time with the same stored
			// values.
			meshFilter.transform.parent.localScale = new Vector3(scaleMultiplier, scaleMultiplier, scaleMultiplier);
			meshFilter.transform.parent.localPosition = newPositions [meshFilter.transform.parent];
        }
	}
}
