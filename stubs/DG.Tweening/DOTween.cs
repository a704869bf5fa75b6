// Stand-in for DOTween (DG.Tweening): tweens stepped by the engine loop's deltaTime each frame.
// Default ease OutQuad, OutBack with its overshoot; SetLoops(n, Yoyo) plays n legs alternating
// direction; OnUpdate runs after each step and OnComplete after the last. A Sequence places Append
// after the previous tween, Join beside the last and Insert at a time. A tween whose target is
// destroyed is killed, as DOTween's safe mode does; DOKill ends a target's tweens without OnComplete.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        OutQuad,
        OutBack
    }

    public enum LoopType
    {
        Yoyo
    }

    public abstract class Tween
    {
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;
        internal Action onEnded;
        internal int loops = 1;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal float elapsed;
        internal bool ended;
        internal bool nested;

        internal abstract float LegDuration { get; }

        internal float Duration => LegDuration * loops;

        internal virtual bool TargetDestroyed => false;

        internal virtual bool Targets(UnityEngine.Object obj) => false;

        internal abstract void Apply(float time);

        /// <summary>
        /// Places the tween at time, runs OnUpdate, and ends it once time reaches its duration.
        /// </summary>
        internal void Goto(float time)
        {
            Apply(time);
            Call(onUpdate);

            if (time >= Duration)
            {
                End();
                Call(onComplete);
            }
        }

        internal void End()
        {
            ended = true;
            onEnded?.Invoke();
        }

        static void Call(TweenCallback callback)
        {
            try
            {
                callback?.Invoke();
            }
            catch (Exception exception)
            {
                EngineLoop.Keep(exception);
            }
        }
    }

    /// <summary>
    /// Tweens one value from what it is when the tween starts to endValue.
    /// </summary>
    sealed class ValueTween<T> : Tween
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly T endValue;
        readonly float duration;
        readonly Func<T, T, float, T> lerp;
        readonly UnityEngine.Object target;
        bool started;
        T startValue;

        internal ValueTween(UnityEngine.Object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            TweenRunner.Add(this);
        }

        internal override float LegDuration => duration;

        internal override bool TargetDestroyed => (object)target != null && target == null;

        internal override bool Targets(UnityEngine.Object obj) => ReferenceEquals(target, obj);

        internal override void Apply(float time)
        {
            if (!started)
            {
                started = true;
                startValue = getter();
            }

            int leg = duration > 0 ? Math.Min((int)(time / duration), loops - 1) : loops - 1;
            float t = duration > 0 ? Math.Min(1f, (time - leg * duration) / duration) : 1f;

            if (leg % 2 == 1)
            {
                t = 1 - t;
            }

            setter(lerp(startValue, endValue, Evaluate(t)));
        }

        float Evaluate(float t)
        {
            if (ease == Ease.OutBack)
            {
                t -= 1;
                return t * t * ((overshoot + 1) * t + overshoot) + 1;
            }
            return -t * (t - 2);
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(Tween tween, float at)> items = new List<(Tween, float)>();
        float lastAt;

        internal Sequence()
        {
            TweenRunner.Add(this);
        }

        public Sequence Append(Tween t) => Place(t, LegDuration);

        public Sequence Join(Tween t) => Place(t, lastAt);

        public Sequence Insert(float atPosition, Tween t) => Place(t, atPosition);

        Sequence Place(Tween tween, float at)
        {
            tween.nested = true;
            items.Add((tween, at));
            lastAt = at;
            return this;
        }

        internal override float LegDuration => items.Count == 0 ? 0 : items.Max(i => i.at + i.tween.Duration);

        internal override void Apply(float time)
        {
            foreach (var (tween, at) in items.Where(i => time >= i.at && !i.tween.ended))
            {
                tween.Goto(Math.Min(time - at, tween.Duration));
            }
        }
    }

    public static class DOTween
    {
        public static Tween To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            return new ValueTween<float>(null, getter, setter, endValue, duration, Lerp);
        }

        public static Sequence Sequence() => new Sequence();

        internal static float Lerp(float a, float b, float t) => a + (b - a) * t;
    }

    public static class TweenSettingsExtensions
    {
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            t.ease = ease;
            t.overshoot = overshoot;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static void DOKill(this Component target) => TweenRunner.Kill(target);

        public static Tween DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new ValueTween<float>(target, () => target.alpha, v => target.alpha = v, endValue, duration, DOTween.Lerp);
        }

        public static Tween DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return new ValueTween<Vector2>(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, LerpVector2);
        }

        public static Tween DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return new ValueTween<Vector2>(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, LerpVector2);
        }

        public static Tween DOScale(this Transform target, float endValue, float duration)
        {
            return new ValueTween<Vector3>(target, () => target.localScale, v => target.localScale = v, Vector3.one * endValue, duration,
                (a, b, t) => a + (b - a) * t);
        }

        public static Tween DOColor(this Image target, Color endValue, float duration)
        {
            return new ValueTween<Color>(target, () => target.color, v => target.color = v, endValue, duration, Color.Lerp);
        }

        static Vector2 LerpVector2(Vector2 a, Vector2 b, float t) => a + (b - a) * t;
    }

    /// <summary>
    /// The running tweens; the engine loop steps them once a frame.
    /// </summary>
    internal static class TweenRunner
    {
        static readonly List<Tween> running = new List<Tween>();

        internal static void Add(Tween tween) => running.Add(tween);

        internal static void Step(float deltaTime)
        {
            foreach (var tween in running.ToList())
            {
                if (tween.nested || tween.ended)
                {
                    running.Remove(tween);
                }
                else if (tween.TargetDestroyed)
                {
                    running.Remove(tween);
                    tween.End();
                }
                else
                {
                    tween.elapsed += deltaTime;
                    tween.Goto(Math.Min(tween.elapsed, tween.Duration));
                }
            }
        }

        internal static void Kill(UnityEngine.Object target)
        {
            foreach (var tween in running.Where(t => !t.ended && t.Targets(target)).ToList())
            {
                tween.End();
            }
        }

        internal static void Clear() => running.Clear();
    }
}
