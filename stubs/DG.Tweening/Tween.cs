// Stands in for DOTween's core (DG.Tweening): tweens that change a value over time, ticked once a frame from
// HostLoop.Updating with Time.deltaTime (Time.unscaledDeltaTime after SetUpdate(true)); sequences that play tweens on
// one timeline; the ease table; loops, links and completion callbacks. A tween takes its start value when it first
// plays (a tween inside a sequence when the sequence reaches it), and is active until it completes or is killed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // In, Out and InOut of each family follow one another (the table in EaseTable relies on that order).
    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public enum LoopType { Restart }

    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        internal float duration;
        internal int loops = 1;
        internal Ease ease = Ease.Unset;
        internal float overshoot = 1.70158f;
        internal bool isIndependentUpdate, started, completed;
        internal object target;
        internal GameObject link;
        internal TweenCallback onComplete;
        float elapsed;
        int renderedLoop;

        internal Tween() { active = true; }

        // True from creation until the tween completes or is killed.
        public bool active { get; internal set; }

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        // A linked object or a Unity target that was destroyed ends the tween.
        internal bool TargetGone => (!ReferenceEquals(link, null) && link == null)
            || (target is UnityEngine.Object o && o == null);

        internal abstract void Startup();
        internal abstract void Render(float eased, bool newLoop);

        // Plays the tween on its own, by dt seconds.
        internal void Advance(float dt)
        {
            elapsed += dt;
            GoTo(elapsed);
        }

        // Puts the tween at time t of its whole run (loops included); at the end it completes.
        internal void GoTo(float t)
        {
            if (!active) return;
            if (!started)
            {
                started = true;
                Startup();
            }
            bool done = t >= FullDuration;
            int loop = 0;
            float local = duration;
            if (!done && duration > 0f)
            {
                loop = (int)(t / duration);
                local = t - loop * duration;
            }
            else if (done && loops > 1) loop = loops - 1;
            Render(EaseTable.Evaluate(ease == Ease.Unset ? DefaultEase : ease, duration > 0f ? local / duration : 1f, overshoot), loop != renderedLoop);
            renderedLoop = loop;
            if (done) Finish();
        }

        internal virtual Ease DefaultEase => Ease.OutQuad;

        void Finish()
        {
            completed = true;
            active = false;
            Call(onComplete);
        }

        internal void KillTween(bool complete)
        {
            if (!active) return;
            if (complete && loops >= 0) GoTo(FullDuration);
            active = false;
        }

        internal static void Call(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    // A tween of one value: on start it takes the start value and returns what applies an eased position (0 = start,
    // 1 = end; eases such as Back go past both).
    public class Tweener : Tween
    {
        readonly Func<Action<float>> startup;
        Action<float> apply;

        internal Tweener(object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
            TweenManager.Add(this);
        }

        internal override void Startup() => apply = startup();
        internal override void Render(float eased, bool newLoop) => apply(eased);
    }

    // Tweens placed on one timeline: Append puts one at the end, Join at the same time as the one placed before it.
    public class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> children = new List<KeyValuePair<float, Tween>>();
        internal float lastInsertTime;

        internal Sequence() { TweenManager.Add(this); }

        internal override Ease DefaultEase => Ease.Linear;

        internal void Insert(float time, Tween tween)
        {
            if (tween == null) return;
            TweenManager.Remove(tween);
            children.Add(new KeyValuePair<float, Tween>(time, tween));
            lastInsertTime = time;
            duration = Mathf.Max(duration, time + tween.FullDuration);
        }

        internal override void Startup() { }

        internal override void Render(float eased, bool newLoop)
        {
            float t = eased * duration;
            foreach (var child in children)
            {
                Tween tween = child.Value;
                if (newLoop && tween.completed)
                {
                    tween.completed = false;
                    tween.active = true;
                }
                if (t < child.Key || !tween.active) continue;
                if (tween.TargetGone) tween.active = false;
                else tween.GoTo(Mathf.Min(t - child.Key, tween.FullDuration));
            }
        }
    }

    // The tweens playing on their own (not inside a sequence), ticked after the behaviours' Update each frame.
    internal static class TweenManager
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            HostLoop.Updating += Tick;
            HostLoop.Resetting += () =>
            {
                foreach (Tween tween in tweens) tween.active = false;
                tweens.Clear();
            };
        }

        internal static void Add(Tween tween) => tweens.Add(tween);
        internal static void Remove(Tween tween) => tweens.Remove(tween);

        static void Tick()
        {
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tween.active) continue;
                try
                {
                    if (tween.TargetGone) tween.KillTween(false);
                    else tween.Advance(tween.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    // A setter that throws kills its tween, as DOTween's safe mode does.
                    Debug.LogException(e);
                    tween.KillTween(false);
                }
            }
            tweens.RemoveAll(t => !t.active);
        }
    }

    // The ease curves: each family is written as its In curve; Out and InOut are made from it.
    internal static class EaseTable
    {
        internal static float Evaluate(Ease ease, float t, float overshoot)
        {
            if (ease == Ease.Linear) return t;
            int family = (ease - Ease.InSine) / 3;
            switch ((ease - Ease.InSine) % 3)
            {
                case 0: return In(family, t, overshoot);
                case 1: return 1f - In(family, 1f - t, overshoot);
                default: return t < 0.5f ? In(family, 2f * t, overshoot) / 2f : 1f - In(family, 2f - 2f * t, overshoot) / 2f;
            }
        }

        static float In(int family, float t, float s)
        {
            switch (family)
            {
                case 0: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case 1: return t * t;
                case 2: return t * t * t;
                case 3: return t * t * t * t;
                case 4: return t * t * t * t * t;
                case 5: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
                case 6: return 1f - Mathf.Sqrt(1f - t * t);
                case 7: return t <= 0f || t >= 1f ? t : -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((10f * t - 10.75f) * 2f * Mathf.PI / 3f);
                case 8: return (s + 1f) * t * t * t - s * t * t;
                default: return 1f - BounceOut(1f - t);
            }
        }

        static float BounceOut(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) return n * (t -= 1.5f / d) * t + 0.75f;
            if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
            return n * (t -= 2.625f / d) * t + 0.984375f;
        }
    }
}
