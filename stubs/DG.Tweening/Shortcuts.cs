// Stands in for DOTween's shortcut extensions (ShortcutExtensions on Transform and Component, DOTweenModuleUI on
// CanvasGroup, Graphic (Text, Image, TMP_Text), Image and RectTransform, DOTweenModuleSprite on SpriteRenderer): each
// makes a tween of one property of its target, from the value the property has when the tween starts. Shakes and
// punches move around the start position and end on it. The snapping flag is taken and not used (no caller sets it).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // Kills the tweens playing on their own that target this component; returns how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            int count = 0;
            foreach (Tween tween in TweenManager.tweens.ToArray())
            {
                if (!tween.active || !ReferenceEquals(tween.target, target)) continue;
                tween.KillTween(complete);
                count++;
            }
            return count;
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.position;
                return e => target.position = Vector3.LerpUnclamped(start, endValue, e);
            });
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.position.x;
                return e =>
                {
                    Vector3 p = target.position;
                    p.x = Mathf.LerpUnclamped(start, endValue, e);
                    target.position = p;
                };
            });
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localPosition;
                return e => target.localPosition = Vector3.LerpUnclamped(start, endValue, e);
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(Vector3.one * endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localScale;
                return e => target.localScale = Vector3.LerpUnclamped(start, endValue, e);
            });
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.eulerAngles, change = RotationChange(start, endValue, mode);
                return e => target.rotation = Quaternion.Euler(start + change * e);
            });
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localEulerAngles, change = RotationChange(start, endValue, mode);
                return e => target.localRotation = Quaternion.Euler(start + change * e);
            });
        }

        // Fast turns each axis the short way; FastBeyond360 turns by the whole difference, full turns included.
        static Vector3 RotationChange(Vector3 start, Vector3 end, RotateMode mode)
        {
            if (mode == RotateMode.FastBeyond360) return end - start;
            return new Vector3(Mathf.DeltaAngle(start.x, end.x), Mathf.DeltaAngle(start.y, end.y), Mathf.DeltaAngle(start.z, end.z));
        }

        // Jumps numJumps times (each a parabola jumpPower high) while moving to endValue.
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            var jump = new Tweener(target, duration, () =>
            {
                Vector3 start = target.position;
                return e =>
                {
                    float hop = e * Mathf.Max(1, numJumps) % 1f;
                    target.position = Vector3.LerpUnclamped(start, endValue, e) + Vector3.up * (jumpPower * 4f * hop * (1f - hop));
                };
            }).SetEase(Ease.Linear);
            var sequence = DOTween.Sequence().Append(jump);
            sequence.target = target;
            return sequence;
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localPosition;
                Vector3[] points = Motion.ShakePoints(duration, strength, vibrato, randomness, fadeOut);
                return e => target.localPosition = start + Motion.Along(points, e);
            }).SetEase(Ease.Linear);
        }

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localPosition;
                return e => target.localPosition = start + punch * Motion.Punch(e, vibrato, elasticity);
            }).SetEase(Ease.Linear);
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.alpha;
                return e => target.alpha = Mathf.LerpUnclamped(start, endValue, e);
            });
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => Fade(target, endValue, duration, () => target.color, c => target.color = c);

        // Tweens the alpha of the colour that get reads and set writes.
        internal static Tweener Fade(object target, float endValue, float duration, System.Func<Color> get, System.Action<Color> set)
        {
            return new Tweener(target, duration, () =>
            {
                float start = get().a;
                return e =>
                {
                    Color c = get();
                    c.a = Mathf.LerpUnclamped(start, endValue, e);
                    set(c);
                };
            });
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.fillAmount;
                return e => target.fillAmount = Mathf.LerpUnclamped(start, Mathf.Clamp01(endValue), e);
            });
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, duration, () =>
            {
                Vector2 start = target.anchoredPosition;
                return e => target.anchoredPosition = Vector2.LerpUnclamped(start, endValue, e);
            });
        }

        public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            return new Tweener(target, duration, () =>
            {
                Vector2 start = target.anchoredPosition;
                return e => target.anchoredPosition = start + punch * Motion.Punch(e, vibrato, elasticity);
            }).SetEase(Ease.Linear);
        }

        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return new Tweener(target, duration, () =>
            {
                Vector2 start = target.anchoredPosition;
                Vector3[] points = Motion.ShakePoints(duration, strength, vibrato, randomness, fadeOut);
                return e => target.anchoredPosition = start + (Vector2)Motion.Along(points, e);
            }).SetEase(Ease.Linear);
        }
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
            => DOTweenModuleUI.Fade(target, endValue, duration, () => target.color, c => target.color = c);
    }

    // The paths of shakes and punches, as offsets from the start position.
    internal static class Motion
    {
        // vibrato points a second in the x/y plane, each turned about half a turn (give or take `randomness` degrees)
        // from the one before, shrinking to nothing when fadeOut; the path starts and ends at offset zero.
        internal static Vector3[] ShakePoints(float duration, float strength, int vibrato, float randomness, bool fadeOut)
        {
            int count = Mathf.Max(2, Mathf.RoundToInt(vibrato * duration));
            var points = new Vector3[count + 1];
            float angle = Random.Range(0f, 360f);
            for (int i = 1; i < count; i++)
            {
                float power = fadeOut ? strength * (count - i) / count : strength;
                angle += 180f + Random.Range(-randomness, randomness);
                points[i] = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0f) * power;
            }
            return points;
        }

        internal static Vector3 Along(Vector3[] points, float e)
        {
            float f = Mathf.Clamp01(e) * (points.Length - 1);
            int i = Mathf.Min((int)f, points.Length - 2);
            return Vector3.LerpUnclamped(points[i], points[i + 1], f - i);
        }

        // A swing towards the punch and back, vibrato half-swings dying out by the end; the swings away from the
        // punch are scaled by elasticity.
        internal static float Punch(float e, int vibrato, float elasticity)
        {
            float swing = Mathf.Sin(e * Mathf.Max(1, vibrato) * Mathf.PI) * (1f - e);
            return swing < 0f ? swing * elasticity : swing;
        }
    }
}
