// Stand-in for DOTween (DG.Tweening), which is not on this machine: tweens advance each frame, eases are linear.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InBack, OutBack, InOutBack }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }

    public abstract class Tween
    {
        internal object target;
        internal float delay, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool isRelative, isIndependentUpdate, started, active = true, completed;
        /// <summary>
        /// The field starts as Linear, while DOTween's own default ease is OutQuad. Goto never
        /// reads it, so SetEase has no effect on the motion.
        /// </summary>
        internal Ease ease = Ease.Linear;
        internal TweenCallback onComplete;
        internal Sequence parent;

        // Length of one loop.
        internal abstract float Duration { get; }

        // Total length with delay and loops; infinite when loops is -1.
        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + Duration * loops;

        // Shows the state at the given time since the tween (with its delay) began.
        internal void Goto(float time)
        {
            elapsed = time;
            if (time < delay && !completed) return;
            if (!started)
            {
                started = true;
                Begin();
            }
            float local = time - delay, d = Duration;
            bool end = loops >= 0 && local >= d * loops;
            int loop = end ? Math.Max(loops - 1, 0) : (d > 0 ? (int)(local / d) : 0);
            float p = end ? 1f : (d > 0 ? (local - loop * d) / d : 1f);
            // Only Yoyo changes the motion. Incremental runs like Restart here, while DOTween
            // carries each loop's end value into the next loop.
            if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1f - p;
            Apply(p, loop);
            if (end && !completed)
            {
                completed = true;
                onComplete?.Invoke();
                if (parent == null) active = false;
            }
        }

        internal virtual void Begin() { }

        internal abstract void Apply(float p, int loop);
    }

    public class Tweener : Tween
    {
        readonly float duration;
        readonly Func<bool, Action<float>> setup;
        Action<float> apply;

        internal Tweener(object target, float duration, Func<bool, Action<float>> setup)
        {
            this.target = target;
            this.duration = duration;
            this.setup = setup;
        }

        internal override float Duration => duration;

        // Start values are read when the tween starts, after its delay.
        internal override void Begin() => apply = setup(isRelative);

        internal override void Apply(float p, int loop) => apply(p);
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> items = new List<(float, Tween, TweenCallback)>();
        float duration, lastStart, lastLocal;
        int lastLoop;

        internal override float Duration => duration;

        internal override void Apply(float p, int loop)
        {
            float local = p * duration;
            if (loop != lastLoop)
            {
                // A new loop replays the children from the start.
                foreach (var item in items)
                    if (item.tween != null) item.tween.completed = false;
                lastLoop = loop;
                lastLocal = -1f;
            }
            foreach (var item in items)
            {
                if (item.tween != null && item.tween.active && local >= item.at && !item.tween.completed)
                    item.tween.Goto(local - item.at);
                else if (item.callback != null && item.at > lastLocal && item.at <= local)
                    item.callback();
            }
            lastLocal = local;
        }

        Sequence Add(float at, Tween t, TweenCallback callback)
        {
            if (t != null)
            {
                t.parent = this;
                DOTween.tweens.Remove(t);
                duration = Math.Max(duration, at + t.FullDuration);
            }
            items.Add((at, t, callback));
            return this;
        }

        public Sequence Append(Tween t)
        {
            lastStart = duration;
            return Add(duration, t, null);
        }

        public Sequence Join(Tween t) => Add(lastStart, t, null);

        public Sequence Insert(float atPosition, Tween t) => Add(atPosition, t, null);

        public Sequence AppendInterval(float interval)
        {
            lastStart = duration;
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            lastStart = duration;
            return Add(duration, null, callback);
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        internal static T Add<T>(T t) where T : Tween
        {
            if (!hooked)
            {
                hooked = true;
                EngineHost.Tweens += Update;
            }
            tweens.Add(t);
            return t;
        }

        static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active) continue;
                // As DOTween's safe mode: a tween whose target was destroyed, or whose setter throws, is killed.
                if (t.target is UnityEngine.Object o && o == null)
                {
                    t.active = false;
                    continue;
                }
                try
                {
                    t.Goto(t.elapsed + (t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime));
                }
                catch (Exception)
                {
                    t.active = false;
                }
            }
            tweens.RemoveAll(t => !t.active);
        }

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Add(new Tweener(null, duration, rel =>
            {
                float from = getter(), to = rel ? from + endValue : endValue;
                return p => setter(from + (to - from) * p);
            }));

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            Add(new Tweener(null, duration, rel =>
            {
                int from = getter(), to = rel ? from + endValue : endValue;
                return p => setter((int)Math.Round(from + (to - from) * (double)p));
            }));

        // A virtual tween: calls setter with values from startValue to endValue.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) =>
            Add(new Tweener(null, duration, rel => p => setter(startValue + (endValue - startValue) * p)));

        // Completes the tweens of a target; returns how many.
        internal static int CompleteTarget(object target)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (t.active && t.target == target)
                {
                    t.Complete();
                    n++;
                }
            return n;
        }

        /// <summary>
        /// DOTween's KillAll returns how many tweens it killed; this one returns nothing.
        /// </summary>
        public static void KillAll(bool complete = false)
        {
            foreach (var t in tweens.ToArray()) t.Kill(complete);
            tweens.Clear();
        }
    }

    public static class TweenExtensions
    {
        // Safe on a null tween, as in DOTween.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) t.Complete();
            t.active = false;
        }

        public static void Complete(this Tween t)
        {
            if (t == null || !t.active) return;
            t.Goto(t.loops < 0 ? t.delay + t.Duration : t.FullDuration);
            t.active = false;
        }

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static bool IsComplete(this Tween t) => t != null && t.completed;
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            t.isRelative = isRelative;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}
