// Working replacement for DOTween: the Ease functions (Penner's formulas, DOTween's default
// overshoot and period) and the shortcut tweens on engine components.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash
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
        static float Sqrt(float x) { return (float)Math.Sqrt(Math.Max(0f, x)); }

        static float In(float x, int p) { return Pow(x, p); }
        static float Out(float x, int p) { return 1 - Pow(1 - x, p); }
        static float InOut(float x, int p) { return x < 0.5f ? Pow(2, p - 1) * Pow(x, p) : 1 - Pow(2 - 2 * x, p) / 2; }

        static float Wave(float u, float period)
        {
            // Penner's elastic oscillation with amplitude 1.70158 (DOTween's default).
            float s = period / TwoPi * (float)Math.Asin(1 / Overshoot);
            return Overshoot * Sin((u - s) * TwoPi / period);
        }

        static float OutBounce(float x)
        {
            const float n = 7.5625f, d = 2.75f;
            if (x < 1 / d) return n * x * x;
            if (x < 2 / d) { x -= 1.5f / d; return n * x * x + 0.75f; }
            if (x < 2.5f / d) { x -= 2.25f / d; return n * x * x + 0.9375f; }
            x -= 2.625f / d;
            return n * x * x + 0.984375f;
        }

        internal static float Evaluate(Ease ease, float x)
        {
            const float s = Overshoot, s2 = Overshoot * 1.525f;
            switch (ease)
            {
                case Ease.InSine: return 1 - Cos(x * Mathf.PI / 2);
                case Ease.OutSine: return Sin(x * Mathf.PI / 2);
                case Ease.InOutSine: return -(Cos(Mathf.PI * x) - 1) / 2;
                case Ease.InQuad: return In(x, 2);
                case Ease.InOutQuad: return InOut(x, 2);
                case Ease.InCubic: return In(x, 3);
                case Ease.OutCubic: return Out(x, 3);
                case Ease.InOutCubic: return InOut(x, 3);
                case Ease.InQuart: return In(x, 4);
                case Ease.OutQuart: return Out(x, 4);
                case Ease.InOutQuart: return InOut(x, 4);
                case Ease.InQuint: return In(x, 5);
                case Ease.OutQuint: return Out(x, 5);
                case Ease.InOutQuint: return InOut(x, 5);
                case Ease.InExpo: return x <= 0 ? 0 : Pow(2, 10 * (x - 1));
                case Ease.OutExpo: return x >= 1 ? 1 : 1 - Pow(2, -10 * x);
                case Ease.InOutExpo:
                    if (x <= 0 || x >= 1) return x <= 0 ? 0 : 1;
                    return x < 0.5f ? Pow(2, 20 * x - 10) / 2 : (2 - Pow(2, -20 * x + 10)) / 2;
                case Ease.InCirc: return 1 - Sqrt(1 - x * x);
                case Ease.OutCirc: return Sqrt(1 - (x - 1) * (x - 1));
                case Ease.InOutCirc:
                    return x < 0.5f ? (1 - Sqrt(1 - 4 * x * x)) / 2 : (Sqrt(1 - (2 - 2 * x) * (2 - 2 * x)) + 1) / 2;
                case Ease.InElastic: return x <= 0 || x >= 1 ? x : -Pow(2, 10 * (x - 1)) * Wave(x - 1, 0.3f);
                case Ease.OutElastic: return x <= 0 || x >= 1 ? x : Pow(2, -10 * x) * Wave(x, 0.3f) + 1;
                case Ease.InOutElastic:
                    if (x <= 0 || x >= 1) return x;
                    x = 2 * x - 1;
                    return x < 0 ? -0.5f * Pow(2, 10 * x) * Wave(x, 0.45f) : 0.5f * Pow(2, -10 * x) * Wave(x, 0.45f) + 1;
                case Ease.InBack: return x * x * ((s + 1) * x - s);
                case Ease.OutBack: x -= 1; return x * x * ((s + 1) * x + s) + 1;
                case Ease.InOutBack:
                    x *= 2;
                    if (x < 1) return 0.5f * x * x * ((s2 + 1) * x - s2);
                    x -= 2;
                    return 0.5f * (x * x * ((s2 + 1) * x + s2) + 2);
                case Ease.InBounce: return 1 - OutBounce(1 - x);
                case Ease.OutBounce: return OutBounce(x);
                case Ease.InOutBounce: return x < 0.5f ? (1 - OutBounce(1 - 2 * x)) / 2 : (1 + OutBounce(2 * x - 1)) / 2;
                // The Flash eases (blinking ramps) are taken as linear.
                case Ease.Linear: case Ease.Flash: case Ease.InFlash: case Ease.OutFlash: case Ease.InOutFlash: return x;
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

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Quaternion q0 = Quaternion.identity;
            if (mode == RotateMode.LocalAxisAdd)
            {
                return V(target, () => { q0 = target.localRotation; return Vector3.zero; },
                    v => target.localRotation = q0 * Quaternion.Euler(v), endValue, duration);
            }
            if (mode == RotateMode.WorldAxisAdd)
            {
                return V(target, () => { q0 = target.rotation; return Vector3.zero; },
                    v => target.rotation = Quaternion.Euler(v) * q0, endValue, duration);
            }
            // Fast takes the shortest way to each angle, FastBeyond360 turns through the full difference.
            Vector3 e0 = Vector3.zero, change = Vector3.zero;
            return V(target, () =>
            {
                e0 = target.localEulerAngles;
                change = endValue - e0;
                if (mode == RotateMode.Fast)
                {
                    change = new Vector3(Mathf.DeltaAngle(e0.x, endValue.x), Mathf.DeltaAngle(e0.y, endValue.y), Mathf.DeltaAngle(e0.z, endValue.z));
                }
                return Vector3.zero;
            }, v => target.localRotation = Quaternion.Euler(e0 + change * v.x), new Vector3(1, 0, 0), duration);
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
