// Stand-in for DOTween's shortcut extensions (DG.Tweening), which are not on this machine: the shortcuts the game calls.
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener Make(object target, float duration, Func<bool, Action<float>> setup) => DOTween.Add(new Tweener(target, duration, setup));

        static Vector3 Lerp(Vector3 a, Vector3 b, float p) => a + (b - a) * p;

        // The punch offset swings vibrato times, shrinking to none at the end.
        static Vector3 Punch(Vector3 punch, float p, int vibrato) => punch * ((1f - p) * (float)Math.Sin(p * vibrato * Math.PI));

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            Make(target, duration, rel =>
            {
                Vector3 from = target.localScale, to = Vector3.one * endValue + (rel ? from : Vector3.zero);
                return p => target.localScale = Lerp(from, to, p);
            });

        /// <summary>
        /// elasticity is ignored. The sine swings fully past the start scale both ways, which
        /// DOTween does only for an elasticity of 1.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            Make(target, duration, rel =>
            {
                Vector3 from = target.localScale;
                return p => target.localScale = from + Punch(punch, p, vibrato);
            });

        // Blendable: applies only the change since the last step, so other rotations add to it.
        public static Tweener DOBlendablePunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            Make(target, duration, rel =>
            {
                Vector3 last = Vector3.zero;
                return p =>
                {
                    Vector3 now = Punch(punch, p, vibrato);
                    target.rotation = Quaternion.Euler(now) * Quaternion.Inverse(Quaternion.Euler(last)) * target.rotation;
                    last = now;
                };
            });

        // Moves along the start position and the waypoints, in straight lines.
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D) =>
            Make(target, duration, rel =>
            {
                var points = new Vector3[path.Length + 1];
                points[0] = target.localPosition;
                for (int i = 0; i < path.Length; i++) points[i + 1] = rel ? points[0] + path[i] : path[i];
                return p =>
                {
                    // Each segment gets an equal share of the time whatever its length, while
                    // DOTween moves along a path by distance.
                    float at = p * (points.Length - 1);
                    int i = Math.Min((int)at, points.Length - 2);
                    target.localPosition = i < 0 ? points[0] : Lerp(points[i], points[i + 1], at - i);
                };
            });

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            Make(target, duration, rel =>
            {
                float from = target.color.a, to = rel ? from + endValue : endValue;
                return p =>
                {
                    var c = target.color;
                    c.a = from + (to - from) * p;
                    target.color = c;
                };
            });

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            Make(target, duration, rel =>
            {
                Color from = target.color;
                return p => target.color = Color.Lerp(from, endValue, p);
            });

        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            Make(target, duration, rel =>
            {
                float from = target.volume;
                // SetRelative has no effect on this fade. In DOTween, a relative fade adds
                // endValue to the starting volume.
                return p => target.volume = from + (endValue - from) * p;
            });

        public static Tweener DOSetFloat(this AudioMixer target, string floatName, float endValue, float duration) =>
            Make(target, duration, rel =>
            {
                target.GetFloat(floatName, out float from);
                return p => target.SetFloat(floatName, from + (endValue - from) * p);
            });

        // Completes every tween of the target; returns how many.
        public static int DOComplete(this Component target) => DOTween.CompleteTarget(target);
    }
}
