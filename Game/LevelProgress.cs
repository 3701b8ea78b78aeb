/*
 * Slides a progress bar horizontally between two anchored X positions using a DOTween animation.
 */
using DG.Tweening;
using UnityEngine;

public class LevelProgress : MonoBehaviour
{
    public float minX;
    public float maxX;
    public float speed = 0.5f;
    RectTransform rt => (RectTransform)transform;
    private float currentX;

    public void SetProgress(float p)
    {
        p = Mathf.Clamp01(p);

        // With minX 0, maxX 200 and p 0.25, the target X is 50.
        float targetX = minX + p * (maxX - minX);

        var cp = rt.anchoredPosition;
        // Every call animates from where the bar is now.
        currentX = cp.x;
        // Tweens X over speed seconds while keeping the Y value from the start of the call.
        DOTween.To(x =>
            {
                rt.anchoredPosition = new Vector2(x, cp.y);
            }, currentX, targetX,
            speed).OnComplete(
            () =>
            {
                currentX = targetX;
            }
        );

    }
}
