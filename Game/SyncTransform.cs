using UnityEngine;
using System;

[ExecuteInEditMode]
public class SyncTransform : MonoBehaviour {

    public bool syncPosition = true;
    public bool syncScale = true;
    public bool syncRotation = true;

    public Transform target;

    [HideInInspector]
    public Rigidbody2D targetBody;

    [NonSerialized]
    public float rotationError = 0;

    [NonSerialized]
    public Quaternion rotationError3D = Quaternion.identity;

    [NonSerialized]
    public Vector3 positionError = Vector3.zero;

    Quaternion rotationOffset2D;    

	// Use this for initialization
	void Start () {

        if (target == null)
            return;

        targetBody = target.GetComponent<Rigidbody2D>();

        if (targetBody != null)
            rotationOffset2D = transform.rotation;

        SyncScale();

        Sync();
    }

    void Update() {

        // if used by the level editor, make sure that te target drags this gameobject in the position
        if (target == null || (targetBody != null && !targetBody.gameObject.activeSelf))
            return;
        
        Sync();

        return;
    }

    public void ResetError() {

        rotationError = 0;
        positionError = Vector3.zero;
        rotationError3D = Quaternion.identity;
    }

    public void SyncScale() {

        // no easy way to figure this out ATM, since the look pos is based on the position of the target
        if (syncScale)
            transform.localScale = target.localScale;
    }

    public void Sync() {

        float delta = Network.EnableSmoothing ? Time.smoothDeltaTime * 4f : 1;

        if (syncPosition) {

            positionError *= 1 - delta;

            // for 2D bodies, only sync the XY coords and keep the own Z
            if (targetBody != null) {
                var newPos = transform.position;
                newPos.x = target.position.x;
                newPos.y = target.position.y;
                transform.position = newPos + positionError;
            }
            else {
                transform.position = target.position + positionError;
            }
        }

        if (syncRotation) {

            // overwrite the target rotation with the client side delta
            if (targetBody != null) {

                rotationError *= 1 - delta;
                transform.rotation = Quaternion.Euler(0, 0, targetBody.rotation + rotationError) * rotationOffset2D;
            }
            else {

                rotationError3D = Quaternion.Slerp(rotationError3D, Quaternion.identity, delta);
                transform.rotation = target.rotation * rotationError3D;
            }
        }
    }
}
