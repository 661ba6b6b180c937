// Stand-in for DOTween's core (DG.Tweening.Core): runs tweens over frames from EngineHost.FrameStart with Time.deltaTime.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    public enum DOTweenAnimationType
    {
        Move,
        LocalMove,
        Rotate,
        LocalRotate,
        Scale
    }

    public sealed class Tween
    {
        internal UnityEngine.Object target;
        internal float duration, delay, elapsed;
        internal Ease ease;
        internal Func<Action<float>> begin;
        internal Action<float> set;
        internal Action complete;

        public bool IsActive { get; internal set; }

        public void Kill()
        {
            IsActive = false;
        }
    }

    public static class TweenRunner
    {
        static readonly List<Tween> tweens = new List<Tween>();

        // begin runs once the delay has passed: it reads the start value and returns the setter for the eased fraction.
        public static Tween Run(UnityEngine.Object target, float duration, float delay, Ease ease, Func<Action<float>> begin, Action complete)
        {
            Tween t = new Tween { target = target, duration = duration, delay = delay, ease = ease, begin = begin, complete = complete, IsActive = true };
            tweens.Add(t);
            EngineHost.FrameStart -= Tick;
            EngineHost.FrameStart += Tick;
            return t;
        }

        static void Tick()
        {
            float dt = Time.deltaTime;
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.IsActive)
                {
                    continue;
                }
                if (t.target == null)
                {
                    t.IsActive = false;
                    continue;
                }
                t.elapsed += dt;
                if (t.elapsed < t.delay)
                {
                    continue;
                }
                if (t.set == null)
                {
                    t.set = t.begin();
                }
                float p = t.duration > 0f ? (t.elapsed - t.delay) / t.duration : 1f;
                if (p >= 0.9999f)
                {
                    p = 1f;
                }
                t.set(Evaluate(t.ease, p));
                if (p == 1f)
                {
                    t.IsActive = false;
                    t.complete?.Invoke();
                }
            }
            tweens.RemoveAll(t => !t.IsActive);
        }

        public static float Evaluate(Ease ease, float t)
        {
            const float c1 = 1.70158f, c3 = c1 + 1f;
            float u = t - 1f;
            switch (ease)
            {
                case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1f - u * u;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * u * u;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f + u * u * u;
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + 4f * u * u * u;
                case Ease.InBack: return c3 * t * t * t - c1 * t * t;
                case Ease.OutBack: return 1f + c3 * u * u * u + c1 * u * u;
                // Eases not listed above run linearly here, whereas DOTween gives each of its
                // eases its own curve.
                default: return t;
            }
        }
    }
}
