// Stand-in for DOTween (not served): tweens that move their value over their duration on the
// engine stand-in's frame clock and call OnComplete at their end. Only the members that are called.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, InCirc, OutQuad, OutBack, InOutSine }

    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    public class Tween
    {
        internal Action<float> apply;
        internal float start = Time.time, delay, duration;
        internal Ease ease = Ease.OutQuad;
        internal object target;
        internal TweenCallback onComplete;
    }

    public class Tweener : Tween { }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static Runner runner;

        class Runner : MonoBehaviour
        {
            void Update()
            {
                foreach (var t in tweens.ToArray())
                {
                    float elapsed = Time.time - t.start - t.delay;
                    if (elapsed < 0 || !tweens.Contains(t)) continue;
                    bool end = elapsed >= t.duration - 1e-4f;
                    try
                    {
                        if (end) tweens.Remove(t);
                        t.apply(Evaluate(t.ease, end ? 1 : elapsed / t.duration));
                        if (end) t.onComplete?.Invoke();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        static float Evaluate(Ease ease, float p) => ease switch
        {
            Ease.Linear => p,
            Ease.InCirc => 1 - MathF.Sqrt(1 - p * p),
            Ease.OutBack => 1 + 2.70158f * MathF.Pow(p - 1, 3) + 1.70158f * MathF.Pow(p - 1, 2),
            Ease.InOutSine => (1 - MathF.Cos(MathF.PI * p)) / 2,
            _ => 1 - (1 - p) * (1 - p),
        };

        internal static Tweener Play(object target, float duration, Action<float> apply)
        {
            if (!runner)
            {
                tweens.Clear();
                runner = new GameObject("[DOTween]").AddComponent<Runner>();
            }
            var t = new Tweener { target = target, duration = duration, apply = apply };
            tweens.Add(t);
            return t;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            // The start value is read when To is called, unlike DOTween, which reads it when the
            // tween starts, after any delay.
            float from = getter();
            return Play(null, duration, p => setter(from + (endValue - from) * p));
        }

        public static int Kill(object target) => tweens.RemoveAll(t => t.target == target);
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            var from = t.localScale;
            return DOTween.Play(t, duration, p => t.localScale = from + (endValue - from) * p);
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration)
        {
            var from = t.localPosition;
            return DOTween.Play(t, duration, p => t.localPosition = from + (endValue - from) * p);
        }

        /// <summary>Each angle takes the shorter way round.</summary>
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration)
        {
            var from = t.localEulerAngles;
            var by = endValue - from;
            by = new Vector3(Shortest(by.x), Shortest(by.y), Shortest(by.z));
            return DOTween.Play(t, duration, p => t.localEulerAngles = from + by * p);
        }

        static float Shortest(float degrees) => ((degrees % 360) + 540) % 360 - 180;

        /// <summary>Adds its own movement to whatever else moves the transform.</summary>
        public static Tweener DOBlendableLocalMoveBy(this Transform t, Vector3 byValue, float duration)
        {
            var moved = Vector3.zero;
            return DOTween.Play(t, duration, p =>
            {
                t.localPosition = t.localPosition + byValue * p - moved;
                moved = byValue * p;
            });
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }
}
