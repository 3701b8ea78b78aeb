/*
 * Lays out the children of content on a circle and turns the ring by drag or by buttons, snapping
 * to whole steps. angleOffset is the ring's current rotation. position counts whole steps and maps
 * to the selected child index. Rotate tweens angleOffset to position times angleStep. LateUpdate
 * places every child from angleOffset each frame, so all movement goes through that one value.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ComplexCarousel : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	[NonSerialized]
	public int selected;
	public Transform content;
	public float radius = 10;
	public Vector3 itemRotation;
	public float perspectiveScale = 0.5f;

	// private variables
	const float snapSpeed = 0.2f;
	private bool rotating;
	private float angleOffset;
	private float angleDelta;
	private int position = 0;     // What's our content position (used for determining snap position)
	private Vector2 lastPos; // Last finger position (can be mouse position with the editor)
	private Tween deltaAnim;
	private Tween angleAnim;
	private float swipeTime = 0f;
	private int startPosition;

	float angleStep
	{
		// One child's share of a full circle, in radians. Max stops an empty content from causing
		// a division by zero.
		get { return (Mathf.PI * 2) / Mathf.Max (content.childCount, 1); }
	}

	void Start ()
	{
		Rotate ();
		LateUpdate ();
	}

	public void RotateLeft ()
	{
		position += 1;
		Rotate ();
	}

	public void RotateRight ()
	{
		position -= 1;
		Rotate ();
    }

	public void Select (int index)
	{
		selected = index;
		// Example with 5 children and index 2: position becomes 3, which Rotate's mapping turns
		// back into 2. The angle jumps here with no tween.
		position = content.childCount - selected;
		angleOffset = angleStep * position;
	}

	//Helpers
	void Rotate ()
	{
		int id = position % content.childCount;
		// C#'s % keeps the sign. With 5 children, position -2 gives id -2 and selected 2, and
		// position 3 gives 5 - 3 = 2 as well.
		selected = id <= 0 ? Mathf.Abs(id) : content.childCount - id;
                
		angleAnim = DOTween
			.To (() => angleOffset, x => angleOffset = x, angleStep * position, snapSpeed)
			.SetEase (Ease.OutBack);
	}

	void Update ()
	{
		swipeTime += Time.deltaTime;
	}

	void SlowDown ()
	{
		position = (int)Mathf.Round (angleOffset / angleStep);
		Rotate ();
	}

	void LateUpdate ()
	{
		foreach (Transform child in content) {
			// The -π/2 shift puts the selected child at the point on the ring where z equals
			// -radius.
			float angle = child.GetSiblingIndex () * angleStep + angleOffset - Mathf.PI / 2;
			Vector3 pos = new Vector3 (Mathf.Cos (angle) * radius, child.localPosition.y, Mathf.Sin (angle) * radius);
			child.localPosition = pos;
			child.rotation = Quaternion.Euler (itemRotation);
		}
	}

	public void OnBeginDrag (PointerEventData eventData)
	{
		lastPos = eventData.position;
		deltaAnim.Kill ();
		angleAnim.Kill ();
		swipeTime = 0f;
		startPosition = position;
	}

	public void OnDrag (PointerEventData eventData)
	{
		// A drag across the full screen width adds 4.712389 radians, whatever the screen size.
		angleOffset += 4.712389f * (eventData.delta.x / Screen.width);

		position = (int)Mathf.Round (angleOffset / angleStep);
		int id = position % content.childCount;
		selected = id <= 0 ? Mathf.Abs(id) : content.childCount - id;
	}

	public void OnEndDrag (PointerEventData eventData)
	{
		float deltaX = eventData.position.x - lastPos.x;

		// A swipe counts as quick when it lasts under a second, moves more than 20 pixels and
		// crosses no step. A quick swipe moves exactly one step, and any other drag snaps to the
		// nearest step.
		if( startPosition == position && Mathf.Abs (deltaX) > 20.0f && swipeTime < 1f)
		{
			if( deltaX > 0.0f )
				RotateLeft();
			else
				RotateRight ();
		}
		else
		{
			SlowDown ();
		}
	}
}
