/*
 * Scales the attached camera's field of view, or its orthographic size, every frame as the screen
 * aspect moves away from the aspect seen at startup. The result is a blend between the original
 * value and the scaled one, weighted by scalingFactor.
 */
using UnityEngine;

public class FOVScaler : MonoBehaviour
{
    private Camera attachedCamera;

    private float originalFov;
    private float originalOrthographicSize;
    public Vector2 referenceResolution;

    public float scalingFactor;

    void Start()
    {
        attachedCamera = GetComponent<Camera>();
        originalFov = attachedCamera.fieldOfView;
        originalOrthographicSize = attachedCamera.orthographicSize;
        // Start overwrites any inspector value with the current screen, long side first. A frame
        // at the startup aspect therefore gives a ratio of 1: at 1920×1080,
        // (1920/1080)×(1080/1920) leaves the original value unchanged.
        referenceResolution.x = Mathf.Max(Screen.width, Screen.height);
        referenceResolution.y = Mathf.Min(Screen.width, Screen.height);
    }

    void Update()
    {
        if (attachedCamera.orthographic)
        {
            float adjustedSize = referenceResolution.x * originalOrthographicSize / referenceResolution.y
                        * ((float)attachedCamera.pixelHeight / (float)attachedCamera.pixelWidth);

            // Mathf.Lerp clamps scalingFactor to 0..1, so 0 keeps the original size and 1 uses the
            // fully adjusted one.
            attachedCamera.orthographicSize = Mathf.Lerp(originalOrthographicSize, adjustedSize, scalingFactor);
        }
        else
        {
            float adjustedFov = referenceResolution.x * originalFov / referenceResolution.y
                        * ((float)attachedCamera.pixelHeight / (float)attachedCamera.pixelWidth);
            
            attachedCamera.fieldOfView = Mathf.Lerp(originalFov, adjustedFov, scalingFactor);
        }
    }
}
