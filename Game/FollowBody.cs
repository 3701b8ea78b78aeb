/*
 * Moves this rig toward a target rigidbody in each LateUpdate, leading it by a smoothed velocity
 * look-ahead. It also pushes its children outward along their starting offsets as the target
 * speeds up. Start records the child offsets that the zoom works from, so the children must be in
 * place before Start.
 */
using System;
using UnityEngine;
using UnityStandardAssets.Utility;
using Random = UnityEngine.Random;

public class FollowBody : MonoBehaviour
{
    public Vector3 offset = Vector3.zero;
    public float moveSpeed = 4f;
    public bool autoTargetPlayer;
    public bool followParentRigidbody = true;
	public SyncTransform targetTransform;
	public Rigidbody targetBody;
	public float lookAheadSpeed = 1f;
	private Vector3 lookAheadVel;
	public Vector3 lookAheadTime;
    public Vector3 lookAheadTimeCameraRelative;

    public Vector3 velocityZoom;

    public float zoomSpeed;

    private Vector3[] childOffsets;

    private float smoothedZoom;


    private void Awake()
    {
        // Set target

        if (targetBody == null && autoTargetPlayer)
        {
            targetBody = GameObject.FindWithTag("Player").GetComponent<Rigidbody>();
        }
    }


    private void Start()
    {
        childOffsets = new Vector3[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
        {
            childOffsets[i] = transform.GetChild(i).localPosition;
        }
    }


    private void LateUpdate()
    {
        float deltaTime = Time.smoothDeltaTime;
        
        // follow target
        if (targetBody != null)
        {
            Rigidbody body = targetBody;
            if (followParentRigidbody)
            {
		        // Follows the rigidbody on the target's grandparent when there is one; with
		        // followParentRigidbody set, the target's transform must have a parent.
		        if (targetBody.transform.parent.parent != null)
		        {
			        Rigidbody rb = targetBody.transform.parent.parent.GetComponent<Rigidbody> ();
			        if (rb != null)
			        {
                        body = rb;
                    }
                }
            }
            lookAheadVel = Vector3.Lerp(lookAheadVel, body.velocity, deltaTime * lookAheadSpeed);
			
			Vector3 lookAheadOffset = lookAheadVel;
			// Look-ahead has a world-axis part and a camera-relative part. With lookAheadTime
			// (0.5,0,0.5) and a smoothed velocity of (10,0,0), the world part is (5,0,0).
			lookAheadOffset.Scale(lookAheadTime);

            // Converting the velocity into Camera.main's local axes lets the camera-relative scale
            // act along the camera's right, up and forward before the result is converted back.
            Vector3 relativeLookAheadOffsetVelocity = Camera.main.transform.InverseTransformVector(lookAheadVel);
            relativeLookAheadOffsetVelocity.Scale(lookAheadTimeCameraRelative);

            lookAheadOffset += Camera.main.transform.TransformVector(relativeLookAheadOffsetVelocity);
            
            Vector3 dest = body.position + offset + lookAheadOffset;
            transform.position = Vector3.Lerp(transform.position, dest, deltaTime * moveSpeed);

            Vector3 modifiedVelocity = body.velocity;

            modifiedVelocity.Scale(velocityZoom);
            // smoothedZoom is shared by all children and lerped once per frame.
            smoothedZoom = Mathf.Lerp(smoothedZoom, modifiedVelocity.magnitude, deltaTime * zoomSpeed);

            for (int i = 0; i < transform.childCount; i++)
            {
                Vector3 localPos = childOffsets[i];
                
                // Each child moves outward along its original direction: an offset of (0,3,-4),
                // length 5, with smoothedZoom 2 becomes (0,4.2,-5.6). A child at the pivot stays
                // put because its normalized vector is zero.
                localPos += localPos.normalized * smoothedZoom;

                transform.GetChild(i).localPosition = localPos;
            }
        }
    }
}
