// Replacement of the tween library's called members (DG.Tweening): tweens really animate, stepped
// once per engine frame by a driver component, eased out (quadratic) as the library does by default.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal float duration, position = -1;
        internal TweenCallback onKill;
        /// <summary>Moves to t seconds in; false when a target has been destroyed.</summary>
        internal abstract bool Goto(float t);
    }

    public class Tweener : Tween
    {
        readonly UnityEngine.Object target;
        readonly Action startup;
        readonly Action<float> apply;
        bool started;

        internal Tweener(UnityEngine.Object target, float duration, Action startup, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
            this.apply = apply;
            DOTween.Add(this);
        }

        internal override bool Goto(float t)
        {
            if (target == null) return false;
            if (position >= duration) return true;
            if (!started) { started = true; startup(); }
            position = t;
            float x = duration <= 0 ? 1 : Math.Clamp(t / duration, 0, 1);
            apply(1 - (1 - x) * (1 - x));
            return true;
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        float lastStart;

        internal Sequence() { DOTween.Add(this); }

        public Sequence Append(Tween t) => Insert(duration, t);
        /// <summary>Starts together with the last appended tween.</summary>
        public Sequence Join(Tween t) => Insert(lastStart, t);
        public Sequence AppendInterval(float interval)
        {
            lastStart = duration;
            duration += interval;
            return this;
        }

        Sequence Insert(float at, Tween t)
        {
            DOTween.Remove(t);
            items.Add((at, t));
            lastStart = at;
            duration = Math.Max(duration, at + t.duration);
            return this;
        }

        internal override bool Goto(float t)
        {
            position = t;
            foreach (var (at, tween) in items)
                if (at <= t && !tween.Goto(t - at)) return false;
            return true;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> playing = new List<Tween>();
        static GameObject driver;

        public static Sequence Sequence() => new Sequence();

        internal static void Add(Tween t)
        {
            if (driver == null)
            {
                // Unlike the library, which also marks its [DOTween] object with
                // DontDestroyOnLoad, this stub leaves the driver object in the scene like any
                // other.
                driver = new GameObject("[DOTween]");
                driver.AddComponent<DOTweenComponent>();
            }
            playing.Add(t);
        }
        internal static void Remove(Tween t) => playing.Remove(t);

        /// <summary>Advances every playing tween; a finished one is killed (OnKill runs), one whose target is gone is dropped.</summary>
        internal static void Step(float dt)
        {
            foreach (var t in playing.ToList())
            {
                if (!playing.Contains(t)) continue;
                bool alive = t.Goto(Math.Max(t.position, 0) + dt);
                if (alive && t.position < t.duration) continue;
                playing.Remove(t);
                if (alive) t.onKill?.Invoke();
            }
        }
    }

    public class DOTweenComponent : MonoBehaviour
    {
        void Update() => DOTween.Step(Time.deltaTime);
    }

    public static class TweenSettingsExtensions
    {
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onKill = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            float from = 0;
            return new Tweener(target, duration, () => from = target.localPosition.y,
                e => target.localPosition = new Vector3(target.localPosition.x, from + (endValue - from) * e, target.localPosition.z));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            return new Tweener(target, duration, () => from = target.localScale, e => target.localScale = from + (endValue - from) * e);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            float from = 0;
            return new Tweener(target, duration, () => from = target.color.a, e =>
            {
                var c = target.color;
                target.color = new Color(c.r, c.g, c.b, from + (endValue - from) * e);
            });
        }
    }
}
