using UnityEngine;

namespace UnityStandardAssets.SceneUtils
{
    /// <summary>
    /// Camera.main must exist, which means a camera tagged MainCamera. Otherwise the ray cannot be
    /// built.
    /// </summary>
    public class PlaceTargetWithMouse : MonoBehaviour
    {
        // A simple script to set the position of an object to where the mouse is pointing.
        // For this to work properly, the ground should have a collider.

        public float surfaceOffset = 1.5f;              // The visible offset between the target and the ground.

        // a reference to an object that you want to send a "SetTarget" message to each
        // time the mouse is pressed.

        public GameObject setTargetOn;

        // Update is called once per frame
        private void Update()
        {
            // only do it on the first finger of a touchscreen, or on the mouse if there is no touchscreen
            if (Input.GetMouseButtonDown(0))
            {
                // get a ray going from the camera out, along the direction between the camera and the
                // screenspace position of the mouse.
                Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);

                // we want to cast the ray, and get back information on the thing that it hit,
                // so make a named variable to store that in
                RaycastHit hit;

                // cast a ray, and if it hits anything set hit to the data from the thing it hits

                if (Physics.Raycast(mouseRay, out hit))
                {
                    // position the target on the point a tiny distance along the normal from where the ray hit
                    transform.position = hit.point + hit.normal*surfaceOffset;

                    // if there is something which "SetTarget" can be sent to, send the message
                    if (setTargetOn != null)
                    {
                        // With Unity's default options, SendMessage logs an error when no
                        // component on setTargetOn has a SetTarget method.
                        setTargetOn.SendMessage("SetTarget", transform);
                    }
                }
            }
        }
    }
}
