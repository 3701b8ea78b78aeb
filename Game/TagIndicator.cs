/*
 * Places this UI image over an object found by targetTag, 1.5 units above its pivot, and pins it
 * to the screen border when that point falls near or beyond the edge. While no target exists, it
 * searches by tag each frame and keeps the image hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class TagIndicator : MonoBehaviour
{
    public Camera uiCamera;
    public string targetTag = "Tag";
    public bool showOnScreen = true;
    public bool showOffScreen = true;
    private RectTransform rectTransform;
    [System.NonSerialized] public GameObject target = null;
    private UnityEngine.UI.Image image;
    void Start()
    {
        rectTransform = transform as RectTransform;
        image = GetComponent<UnityEngine.UI.Image>();
    }

    void Update()
    {
        if (target == null)
        {
            target = GameObject.FindWithTag(targetTag);
            if (target == null)
            {
                image.enabled = false;
                return;
            }
            else
            {
                image.enabled = true;
            }
        }

        Vector3 reticulePos = target.transform.position;
        reticulePos.y += 1.5f;
        // A negative local z means the point is behind the camera; WorldToScreenPoint mirrors such
        // points, so the result is negated to push the marker toward the side the target is really
        // on.
        Vector3 headingVec = Camera.main.transform.InverseTransformPoint(reticulePos);

        Vector2 imageHalf = 0.5f * rectTransform.sizeDelta;
        Vector2 rawPoint = Camera.main.WorldToScreenPoint(reticulePos);
        if (headingVec.z < 0)
        {
            rawPoint = -rawPoint;
        }

        // Edge band test: with a 40×40 image, imageHalf is 20, so x of 20 or less, or x of
        // Screen.width - 20 or more, counts as at the edge.
        if (rawPoint.x <= imageHalf.x ||
            rawPoint.x >= Screen.width - imageHalf.x ||
            rawPoint.y <= imageHalf.y ||
            rawPoint.y >= Screen.height - imageHalf.y)
        {
            if (showOnScreen)
            {
                image.enabled = showOffScreen;
            }
            else
            {
                // The point counts as truly off-screen only once it is past the edge by a full
                // half size, which is x of -20 or less in the same example.
                bool isOffscreen = (rawPoint.x <= -imageHalf.x ||
                     rawPoint.x >= Screen.width + imageHalf.x ||
                     rawPoint.y <= -imageHalf.y ||
                     rawPoint.y >= Screen.height + imageHalf.y);
                image.enabled = showOffScreen && isOffscreen;
            }

            Vector3 screenPoint = rawPoint;
            screenPoint.x = Mathf.Clamp(screenPoint.x, imageHalf.x, Screen.width - imageHalf.x);
            screenPoint.y = Mathf.Clamp(screenPoint.y, imageHalf.y, Screen.height - imageHalf.y);

            rectTransform.position = screenPoint;
            // Scale eases toward 1 at the edge and toward 0.65 on screen, at a rate tied to
            // smoothed frame time.
            rectTransform.localScale = Vector3.Lerp(rectTransform.localScale, Vector3.one, Time.smoothDeltaTime * 30);
        }
        else
        {
            image.enabled = showOnScreen;
            rectTransform.localScale = Vector3.Lerp(rectTransform.localScale, Vector3.one * 0.65f, Time.smoothDeltaTime * 30);
            rectTransform.position = rawPoint;
        }
    }
}
