// Plain stand-in for Unity's ParticleSystem: emits at rateOverTime while playing, up to
// maxParticles, for main.duration (looping or not); particles leave along the system's up axis
// at startSpeed, fall with gravity times gravityModifier, age and die, with their custom data
// kept aligned. Simulated after LateUpdate each frame. Sub-systems and drawing are left out.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public enum ParticleSystemCustomData { Custom1 = 0 }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            /// <summary>
            /// Holds a single constant, so every read gets this value. Unity's MinMaxCurve also has
            /// curve and random-between-two-constants modes, which cannot be set here.
            /// </summary>
            [SerializeField] float m_ConstantMax;

            public MinMaxCurve(float constant) : this() { m_ConstantMax = constant; }

            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            /// <summary>Degrees per second around z.</summary>
            public float angularVelocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
        }

        public struct MainModule
        {
            readonly ParticleSystem s;

            internal MainModule(ParticleSystem system) { s = system; }

            public float duration { get { return s.m_Duration; } set { s.m_Duration = value; } }
            public bool loop { get { return s.m_Loop; } set { s.m_Loop = value; } }
            public bool playOnAwake { get { return s.m_PlayOnAwake; } set { s.m_PlayOnAwake = value; } }
            public MinMaxCurve startSpeed { get { return s.m_StartSpeed; } set { s.m_StartSpeed = value; } }
            public MinMaxCurve startLifetime { get { return s.m_StartLifetime; } set { s.m_StartLifetime = value; } }
            public MinMaxCurve gravityModifier { get { return s.m_GravityModifier; } set { s.m_GravityModifier = value; } }
            public int maxParticles { get { return s.m_MaxParticles; } set { s.m_MaxParticles = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;

            internal EmissionModule(ParticleSystem system) { s = system; }

            public MinMaxCurve rateOverTime { get { return s.m_RateOverTime; } set { s.m_RateOverTime = value; } }
        }

        /// <summary>
        /// A fixed vector. Unity's gravityModifier scales Physics.gravity, so a change to the
        /// project's gravity setting is not followed here.
        /// </summary>
        static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        [SerializeField] float m_Duration = 5f;
        [SerializeField] bool m_Loop = true;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] MinMaxCurve m_StartSpeed = 5f;
        [SerializeField] MinMaxCurve m_StartLifetime = 5f;
        [SerializeField] MinMaxCurve m_GravityModifier = 0f;
        [SerializeField] int m_MaxParticles = 1000;
        [SerializeField] MinMaxCurve m_RateOverTime = 10f;

        readonly List<Particle> particles = new List<Particle>();
        readonly List<Vector4> custom1 = new List<Vector4>();
        bool playing, emitting;
        float m_Time, toEmit;

        static ParticleSystem()
        {
            EngineHost.LateUpdateHook += () =>
            {
                foreach (var s in EngineHost.Live<ParticleSystem>().ToList())
                {
                    if (Object.IsAlive(s) && s.gameObject.activeInHierarchy) s.Simulate(Time.deltaTime);
                }
            };
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public bool isEmitting { get { return playing && emitting; } }
        public int particleCount { get { return particles.Count; } }

        void OnEnable()
        {
            if (m_PlayOnAwake) Play();
        }

        void OnDisable() { Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear); }

        /// <summary>
        /// withChildren is ignored here and in Stop and Clear. In Unity, true also plays, stops or
        /// clears the child particle systems.
        /// </summary>
        public void Play(bool withChildren = true)
        {
            if (playing && emitting) return;
            playing = emitting = true;
            m_Time = 0f;
            toEmit = 0f;
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            emitting = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) Clear();
            if (particles.Count == 0) playing = false;
        }

        public void Clear(bool withChildren = true)
        {
            particles.Clear();
            custom1.Clear();
        }

        /// <summary>Copies min(array length, count) particles; returns how many were copied.</summary>
        public int GetParticles(Particle[] array)
        {
            int n = Math.Min(array.Length, particles.Count);
            particles.CopyTo(0, array, 0, n);
            return n;
        }

        /// <summary>Fills the list with one value per live particle.</summary>
        public int GetCustomParticleData(List<Vector4> customData, ParticleSystemCustomData streamIndex)
        {
            customData.Clear();
            customData.AddRange(custom1);
            return customData.Count;
        }

        public void SetCustomParticleData(List<Vector4> customData, ParticleSystemCustomData streamIndex)
        {
            for (int i = 0; i < custom1.Count && i < customData.Count; i++) custom1[i] = customData[i];
        }

        void Simulate(float dt)
        {
            if (!playing || dt <= 0f) return;

            // Existing particles age, fall and move; dead ones leave with their custom data.
            var g = gravity * m_GravityModifier.constant;
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                var p = particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f)
                {
                    particles.RemoveAt(i);
                    custom1.RemoveAt(i);
                    continue;
                }
                p.velocity += g * dt;
                p.position += p.velocity * dt;
                particles[i] = p;
            }

            if (emitting)
            {
                float emitTime = dt;
                m_Time += dt;
                if (m_Time >= m_Duration)
                {
                    if (m_Loop) m_Time = m_Duration > 0f ? m_Time % m_Duration : 0f;
                    else { emitTime = Mathf.Max(0f, dt - (m_Time - m_Duration)); m_Time = m_Duration; emitting = false; }
                }
                toEmit += m_RateOverTime.constant * emitTime;
                int count = Mathf.FloorToInt(toEmit);
                toEmit -= count;
                for (int i = 0; i < count && particles.Count < m_MaxParticles; i++) Emit();
            }
            else if (particles.Count == 0)
            {
                playing = false;
            }
        }

        void Emit()
        {
            float life = m_StartLifetime.constant;
            particles.Add(new Particle
            {
                position = transform.position,
                velocity = transform.up * m_StartSpeed.constant,
                remainingLifetime = life,
                startLifetime = life
            });
            custom1.Add(Vector4.zero);
        }
    }
}
