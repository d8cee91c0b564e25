// Plain stand-in for Unity's AnimationCurve, Keyframe and WrapMode (engine stand-in): cubic Hermite curves, clamped outside their keys.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's WrapMode also has Loop and PingPong, which this stub lacks.
    /// </summary>
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        ClampForever = 8
    }

    [Serializable]
    public struct Keyframe
    {
        /// <summary>
        /// Unity's Keyframe also carries tangent weights and a weighted mode. This stub has none,
        /// so every segment is an unweighted Hermite.
        /// </summary>
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Keys = new Keyframe[0];
        [SerializeField] WrapMode m_PreWrapMode = WrapMode.ClampForever;
        [SerializeField] WrapMode m_PostWrapMode = WrapMode.ClampForever;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public AnimationCurve() { }

        public Keyframe[] keys
        {
            get { return (Keyframe[])Keys.Clone(); }
            set
            {
                m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray();
            }
        }
        Keyframe[] Keys => m_Keys ?? (m_Keys = new Keyframe[0]);
        public int length => Keys.Length;
        public Keyframe this[int index] => Keys[index];
        public WrapMode preWrapMode { get { return m_PreWrapMode; } set { m_PreWrapMode = value; } }
        public WrapMode postWrapMode { get { return m_PostWrapMode; } set { m_PostWrapMode = value; } }

        /// <summary>
        /// Evaluate always clamps to the first and last key values and ignores preWrapMode and
        /// postWrapMode. Unity loops or ping-pongs outside the keys when those modes ask for it.
        /// </summary>
        public float Evaluate(float time)
        {
            var k = Keys;
            if (k.Length == 0) return 0f;
            if (k.Length == 1) return k[0].value;
            float start = k[0].time, end = k[k.Length - 1].time;
            if (time <= start) return k[0].value;
            if (time >= end) return k[k.Length - 1].value;
            int i = 1;
            while (k[i].time < time) i++;
            return Hermite(k[i - 1], k[i], time);
        }

        static float Hermite(Keyframe a, Keyframe b, float t)
        {
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            float m0 = a.outTangent, m1 = b.inTangent;
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return a.value;
            float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * m0 * dt
                + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * m1 * dt;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeStart == timeEnd ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, slope, slope), new Keyframe(timeEnd, valueEnd, slope, slope));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) =>
            new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));
    }
}
