// Working replacement for DOTween: the Ease functions (Penner's formulas, DOTween's default
// overshoot and period) and the shortcut tweens on engine components.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InOutSine, OutQuad, OutElastic, InBack, OutBack
    }

    static class Easing
    {
        const float Overshoot = 1.70158f;
        const float TwoPi = Mathf.PI * 2f;

        /// <summary>Eased value of a tween at normalized time x; a curve is read over its own length.</summary>
        internal static float Evaluate(Tween t, float x)
        {
            if (t.curve == null) return Evaluate(t.ease, x);
            int n = t.curve.length;
            return t.curve.Evaluate(n > 0 ? x * t.curve[n - 1].time : x);
        }

        static float Pow(float x, float p) { return (float)Math.Pow(x, p); }
        static float Sin(float x) { return (float)Math.Sin(x); }
        static float Cos(float x) { return (float)Math.Cos(x); }

        static float Out(float x, int p) { return 1 - Pow(1 - x, p); }

        static float Wave(float u, float period)
        {
            // Penner's elastic oscillation with amplitude 1.70158 (DOTween's default).
            float s = period / TwoPi * (float)Math.Asin(1 / Overshoot);
            return Overshoot * Sin((u - s) * TwoPi / period);
        }

        internal static float Evaluate(Ease ease, float x)
        {
            const float s = Overshoot;
            switch (ease)
            {
                case Ease.InOutSine: return -(Cos(Mathf.PI * x) - 1) / 2;
                case Ease.OutElastic: return x <= 0 || x >= 1 ? x : Pow(2, -10 * x) * Wave(x, 0.3f) + 1;
                case Ease.InBack: return x * x * ((s + 1) * x - s);
                case Ease.OutBack: x -= 1; return x * x * ((s + 1) * x + s) + 1;
                case Ease.Linear: return x;
                default: return Out(x, 2); // OutQuad, also DOTween's default for Unset
            }
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener V(UnityEngine.Object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            return new Tweener(target, get, set, end, duration);
        }

        static Tweener F(UnityEngine.Object target, Func<float> get, Action<float> set, float end, float duration)
        {
            return new Tweener(target, () => new Vector3(get(), 0, 0), v => set(v.x), new Vector3(end, 0, 0), duration);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return V(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return F(target, () => target.position.x, x => { var p = target.position; p.x = x; target.position = p; }, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return F(target, () => target.position.y, y => { var p = target.position; p.y = y; target.position = p; }, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return V(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        /// <summary>
        /// mode is ignored in this stub. The tween carries v from zero to endValue and applies it
        /// on top of the local rotation read when the tween starts, so endValue always acts as an
        /// added offset. DOTween's default Fast mode instead rotates to endValue as the target
        /// local rotation.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            Quaternion q0 = Quaternion.identity;
            return V(target, () => { q0 = target.localRotation; return Vector3.zero; },
                v => target.localRotation = q0 * Quaternion.Euler(v), endValue, duration);
        }

        /// <summary>Scale punch: a decaying oscillation around the start scale that ends on it; elasticity
        /// (0-1) is how far the backward swings go past the start.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            elasticity = Mathf.Clamp01(elasticity);
            float cycles = Math.Max(0.5f, vibrato * duration * 0.5f);
            var t = V(target, () => target.localScale, v => target.localScale = v, punch, duration);
            t.lerp = (start, p, e) =>
            {
                float w = (float)Math.Sin(Mathf.PI * 2f * cycles * e);
                if (w < 0) w *= elasticity;
                return start + p * (w * (1 - e));
            };
            return t;
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return F(target, () => target.anchoredPosition.y,
                y => { var p = target.anchoredPosition; p.y = y; target.anchoredPosition = p; }, endValue, duration);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return F(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return F(target, () => target.fillAmount, f => target.fillAmount = f, Mathf.Clamp01(endValue), duration);
        }
    }
}
