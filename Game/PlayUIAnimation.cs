/*
 * Plays a DOTween animation on this transform when it starts, chosen by type: a scale punch of
 * size amount, or a linear walk along local path points that plays back and forth. A duration of
 * zero or less skips the animation.
 */
using DG.Tweening;
using UnityEngine;

public class PlayUIAnimation : MonoBehaviour
{
    public enum AnimationType
    {
        PunchScale,
        LocalPath
    }

    public AnimationType type;
    public Vector3 amount;
    public float duration = 0.3f;
    public float delay;
    /// <summary>
    /// Passed to SetLoops on the sequence; DOTween treats -1 as looping forever.
    /// </summary>
    public int loops;
    public Vector3[] path;

    private void Start()
    {
        if (duration <= 0)
        {
            return;
        }

        switch (type)
        {
            case AnimationType.PunchScale:
                DOTween.Sequence()
                    .Append(transform.DOPunchScale(amount, duration, 10, 1).SetDelay(delay))
                    .SetLoops(loops);
                break;
            case AnimationType.LocalPath:
                // Yoyo loops run the path forward, then backward, on alternate loops, while
                // PunchScale uses the default restart loop type.
                DOTween.Sequence()
                    .Append(transform.DOLocalPath(path, duration, PathType.Linear, PathMode.Full3D).SetDelay(delay))
                    .SetLoops(loops, LoopType.Yoyo);
                break;
        }
    }
}
