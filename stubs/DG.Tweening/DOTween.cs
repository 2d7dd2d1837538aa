// Stands in for DOTween's API (DG.Tweening): DOTween.Sequence/To/KillAll, DOVirtual.Float, the settings chained on a
// tween (SetEase, SetLoops, SetUpdate, SetLink, OnComplete, Append/Join/AppendInterval) and Kill/IsActive/
// WaitForCompletion.
using System.Collections;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new Tweener(null, duration, () =>
            {
                float start = getter();
                return e => setter(Mathf.LerpUnclamped(start, endValue, e));
            });
        }

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return new Tweener(null, duration, () => e => setter(Mathf.LerpUnclamped(startValue, endValue, e)));
        }

        // Kills every tween playing on its own; returns how many.
        public static int KillAll(bool complete = false)
        {
            int count = 0;
            foreach (Tween tween in TweenManager.tweens.ToArray())
            {
                if (!tween.active) continue;
                tween.KillTween(complete);
                count++;
            }
            return count;
        }
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            return DOTween.To(value => onVirtualUpdate(value), from, to, duration);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        // The overshoot is how far the Back eases go past their ends.
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            t.ease = ease;
            t.overshoot = overshoot;
            return t;
        }

        // -1 loops forever.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (!t.started) t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        // true: the tween runs on unscaled time, so it also plays while Time.timeScale is 0.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        // The tween is killed when the linked object is destroyed.
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            t.link = gameObject;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Insert(s.duration, t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Insert(s.lastInsertTime, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.duration += interval;
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null) return;
            t.KillTween(complete);
        }

        public static bool IsActive(this Tween t) => t != null && t.active;

        // A yield instruction that keeps a coroutine waiting while the tween is active (until it completes or is killed).
        public static YieldInstruction WaitForCompletion(this Tween t) => new TweenWait(t);

        sealed class TweenWait : YieldInstruction, IEnumerator
        {
            readonly Tween tween;

            internal TweenWait(Tween tween) { this.tween = tween; }

            public object Current => null;
            public bool MoveNext() => tween != null && tween.active;
            public void Reset() { }
        }
    }
}
