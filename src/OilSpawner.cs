/*
 * Drives a particle system with its renderer off and gives each emitted particle a pooled
 * OilParticle blob, which follows the particle until it is released to 2D physics. FixedUpdate
 * pairs particles with blobs through each particle's Custom1 data, moves unreleased blobs to their
 * particles, and makes a blob dynamic once its particle is old, finished or falling. Blobs sit in
 * physicsOil at index Id minus one and go back to the pool through their OnHide event. The static
 * ActiveParticleCount, raised here and lowered by the blobs, shows when a spray is over. SpawnOil
 * returns the ceiling set by an earlier SetParticleCeiling call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

namespace Brinonor.OilHunt2
{
    [RequireComponent(typeof(ParticleSystem))]
    public class OilSpawner : MonoBehaviour
    {
        #region Variables
        [SerializeField] protected OilParticle prefabOil;
        [SerializeField] protected ParticleSystem system;

        /// <summary>
        /// Seconds after birth at which a particle's blob is released even if it is still rising.
        /// </summary>
        [SerializeField] protected float releaseTime = 0.1f;
        /// <summary>
        /// Number of blobs created up front for the pool.
        /// </summary>
        [SerializeField] protected int maxParticles;

        /// <summary>
        /// Speed-based rate, in scale units per second, at which imposters shrink to zero.
        /// </summary>
        [SerializeField] protected float imposterHideSpeed = 0.1f;

        [Header("Sound")]
        [DarkTonic.MasterAudio.SoundGroup]
        [SerializeField] protected string soundFloorHit;
        /// <summary>
        /// Seconds a floor-hit sound plays before it is stopped.
        /// </summary>
        [SerializeField] protected float playLength;

        private Transform rootOil;
        private ParticleSystem.Particle[] particles;
        private List<OilParticle> physicsOil;
        /// <summary>
        /// Custom1 per particle: x holds the blob id (1-based), y becomes 1 once the blob is
        /// released to physics, and w becomes 1 when the blob is gone and the particle is ignored.
        /// </summary>
        private readonly List<Vector4> particleData = new List<Vector4>();
        /// <summary>
        /// Last id handed out in this spray; ids start at 1, so this also counts the blobs spawned.
        /// </summary>
        private int uId;

        /// <summary>
        /// Set by StopAndPhysics; CleanupToImposter then leaves the blobs alone.
        /// </summary>
        private bool impostorToPhysics;
        /// <summary>
        /// Makes the end-of-spray check fire once per spray.
        /// </summary>
        private bool stopComplete;

        private readonly Queue<OilParticle> pool = new Queue<OilParticle>();

        /// <summary>
        /// The running floor-sound coroutine; disposing it cancels the timed stop of the previous
        /// sound.
        /// </summary>
        private IDisposable soundPlayer;
        #endregion


        public ParticleSystem ParticleSystem { get { return system; } }
        public int ParticleTotal { get { return uId; } }
        public int MaxParticles { get { return maxParticles; } }
        public int ParticleCeiling { get; protected set; }
        public bool OilFalling { get; protected set; }
        public bool Spawning { get; protected set; }
        /// <summary>
        /// Shared with OilParticle, which decrements it.
        /// </summary>
        public static int ActiveParticleCount { get; set; }

        private void Reset()
        {
            system = GetComponent<ParticleSystem>();
        }

        private void Start()
        {
            var systemRend = system.GetComponent<ParticleSystemRenderer>();
            // Only the blobs are drawn; the particles just drive their motion.
            systemRend.enabled = false;

            var rootObj = new GameObject("Oil Root");
            rootOil = rootObj.transform;

            // Every blob is made up front, inactive, kinematic and unsimulated, under one root.
            for (int o = 0; o < maxParticles; o++)
            {
                var oilCopy = Instantiate(prefabOil);
                oilCopy.Body.bodyType = RigidbodyType2D.Kinematic;
                oilCopy.Body.simulated = false;
                oilCopy.gameObject.SetActive(false);
                oilCopy.transform.SetParent(rootOil);
                pool.Enqueue(oilCopy);
            }

            Init();
        }

        private void Init()
        {
            if (physicsOil == null)
            {
                // Starts with one null slot per system max particle; FixedUpdate grows the list if
                // ids go past it.
                physicsOil = new List<OilParticle>(system.main.maxParticles);
                physicsOil.AddRange(new OilParticle[system.main.maxParticles]);
            }

            // Resized every fixed step to the live particle count, so GetParticles fills exactly
            // the live ones.
            particles = new ParticleSystem.Particle[system.particleCount];
        }

        public void ResetCounters()
        {
            uId = 0;
            ActiveParticleCount = 0;
        }

        public int SetParticleCeiling(float duration)
        {
            // Example: a duration of 2 at 30 particles per second gives a ceiling of 60.
            ParticleCeiling = Mathf.FloorToInt(duration * system.emission.rateOverTime.constant);
            return ParticleCeiling;
        }

        public int SpawnOil(float duration, float spraySpeed)
        {
            ResetCounters();

            OilFalling = false;
            Spawning = true;
            impostorToPhysics = false;
            stopComplete = false;
            // Clears leftovers from the previous spray before this one starts.
            system.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = system.main;
            main.startSpeed = spraySpeed;
            main.loop = false;
            // One second longer than the requested duration; FixedUpdate also stops emission once
            // the ceiling is reached.
            main.duration = duration + 1f;

            system.Play();

            // This is the ceiling set earlier by SetParticleCeiling, not one derived from
            // duration.
            return ParticleCeiling;
        }

        public void StopAndPhysics()
        {
            impostorToPhysics = true;
            system.Stop(false, ParticleSystemStopBehavior.StopEmitting);

            // Every tracked blob, including unreleased ones, becomes dynamic at once.
            for (int o = 0; o < physicsOil.Count; o++)
            {
                var oilP = physicsOil[o];
                if (oilP == null) continue;

                oilP.Body.bodyType = RigidbodyType2D.Dynamic;
                oilP.Body.simulated = true;
            }
        }

        public void StopAndClear()
        {
            system.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);

            for (int o = 0; o < physicsOil.Count; o++)
            {
                var oilP = physicsOil[o];
                if (oilP == null) continue;

                // Hiding goes through OnHide, which empties each slot and refills the pool.
                oilP.HideParticle();
            }
        }

        private void FixedUpdate()
        {
            Init();

            system.GetParticles(particles);
            system.GetCustomParticleData(particleData, ParticleSystemCustomData.Custom1);
            for (int p = 0; p < particles.Length; p++)
            {
                var particle = particles[p];
                var data = particleData[p];
                // Particles whose blob is gone no longer drive anything.
                if (data.w > 0f) continue;

                // x under 1 means no id yet, since ids start at 1; once the ceiling is reached,
                // new particles never get a blob.
                if (data.x < 1f && uId < ParticleCeiling) //New particle
                {
                    uId++;
                    data.x = uId;
                    data.y = 0;

                    // When the pool is empty, the first live blob is recycled. Its hide event puts
                    // it back into the pool.
                    if (pool.Count == 0)
                    {
                        for (int o = 0; o < physicsOil.Count; o++)
                        {
                            var oilP = physicsOil[o];
                            if (oilP == null) continue;

                            oilP.transform.localScale = prefabOil.transform.localScale;
                            oilP.HideParticle();
                            break;
                        }
                    }

                    var deQueued = pool.Dequeue();
                    deQueued.OnHide += HandleParticleHide;
                    deQueued.OnFloorHit += HandleParticleHitFloor;
                    deQueued.Id = uId;
                    deQueued.ShowParticle(particle.position);

                    while (uId >= physicsOil.Count) physicsOil.AddRange(new OilParticle[10]);
                    // The slot index is the id minus one; the list first grows in blocks of ten if
                    // needed.
                    physicsOil[uId - 1] = deQueued;
                    ActiveParticleCount++;
                }

                if (data.x > 0)
                {
                    // Rounded because the id is stored as a float.
                    int uIndex = Mathf.RoundToInt(data.x);
                    var oilBlob = physicsOil[uIndex - 1];
                    // A null slot means the blob was hidden and returned to the pool, so the
                    // particle is marked and skipped from then on.
                    if (oilBlob == null)
                    {
                        data.w = 1f;
                    }
                    else
                    {
                        // Unreleased blobs follow their particle each step.
                        if (data.y < 1) oilBlob.Body.MovePosition(particle.position);

                        // Released when the particle's life is over, it is older than releaseTime,
                        // or it has started to fall; with releaseTime 0.1, a particle 0.15 s old
                        // is released even while rising.
                        bool expired = particle.remainingLifetime <= float.Epsilon
                            || particle.startLifetime - particle.remainingLifetime > releaseTime
                            || particle.velocity.y < 0f;

                        if (expired && data.y < 1)
                        {
                            OilFalling = true;
                            // The blob takes over the particle's motion, so the hand-off keeps its
                            // speed and spin.
                            oilBlob.Body.velocity = particle.velocity;
                            oilBlob.Body.angularVelocity = particle.angularVelocity;
                            oilBlob.Body.bodyType = RigidbodyType2D.Dynamic;
                            oilBlob.Body.simulated = true;
                            data.y = 1;
                        }
                    }
                }

                // Vector4 is a value type, so the changed data is stored back and then pushed to
                // the system for the next step.
                particleData[p] = data;
            }

            system.SetCustomParticleData(particleData, ParticleSystemCustomData.Custom1);

            // Stops emitting once the ceiling is spent, keeping the live particles.
            if (system.isEmitting && uId >= ParticleCeiling) system.Stop(false);

            // The spray is done when no counted blob remains and emission has stopped.
            if (Spawning && !stopComplete && ActiveParticleCount <= 0 && !system.isEmitting)
            {
                stopComplete = true;
                Spawning = false;
            }
        }

        private void HandleParticleHitFloor(OilParticle particle)
        {
            // After unsubscribing, a blob plays the sound at most once until it is spawned again.
            particle.OnFloorHit -= HandleParticleHitFloor;

            // Only one floor sound runs at a time; a new hit cancels the previous coroutine, which
            // then skips its StopAllOfSound.
            if (soundPlayer != null) soundPlayer.Dispose();
            soundPlayer = Observable.FromCoroutine(PlayFloorHit).Subscribe();
        }

        IEnumerator PlayFloorHit(CancellationToken cancel)
        {
            MasterAudio.PlaySound(soundFloorHit);

            float time = playLength;
            while (time > 0f && !cancel.IsCancellationRequested)
            {
                yield return null;
                time -= Time.deltaTime;
            }

            if (!cancel.IsCancellationRequested)
            {
                MasterAudio.StopAllOfSound(soundFloorHit);
            }

            soundPlayer = null;
        }

        private void HandleParticleHide(int i, bool isPlayer)
        {
            // Ids are 1-based, so the slot is i minus 1.
            var particle = physicsOil[i - 1];
            // Returns early when the slot is already empty, as on a second hide of the same blob,
            // so it is not pooled twice.
            if (particle == null)
            {
                return;
            }
            particle.OnHide -= HandleParticleHide;
            particle.OnFloorHit -= HandleParticleHitFloor;

            physicsOil[i - 1] = null;
            pool.Enqueue(particle);
        }

        public Transform CleanupToImposter(int layer, Vector3 position)
        {
            var tempObj = new GameObject("Oil Imposter");
            tempObj.layer = layer;
            var tempT = tempObj.transform;
            tempT.position = position;

            // After StopAndPhysics, the root is returned empty and the blobs stay.
            if (impostorToPhysics) return tempT;

            var seq = DOTween.Sequence();
            for (int o = 0; o < physicsOil.Count; o++)
            {
                var oilP = physicsOil[o];
                if (oilP == null) continue;

                var phyBlobObj = oilP.gameObject;
                if (!phyBlobObj.activeSelf) continue;

                if (oilP.Body.bodyType == RigidbodyType2D.Dynamic)
                {
                    // Blobs still moving vertically are hidden without an imposter.
                    if (Math.Abs(oilP.Body.velocity.y) > Vector2.kEpsilon)
                    {
                        oilP.HideParticle();
                        continue;
                    }
                }

                var physBlobT = oilP.transform;

                var newName = string.Format("Oil Imposter {0}", o);
                var imposterObj = new GameObject(newName);
                // Takes the blob's layer, not the layer given to the root.
                imposterObj.layer = phyBlobObj.layer;
                var imposter = imposterObj.AddComponent<SpriteRenderer>();
                imposter.sprite = oilP.Sprite.sprite;
                imposter.color = oilP.Sprite.color;

                // Matches the blob's drawn size: the root scale times the sprite child's scale.
                float scale = physBlobT.localScale.x * oilP.Sprite.transform.localScale.x;

                var imposterT = imposterObj.transform;
                imposterT.position = physBlobT.position;
                imposterT.localScale = new Vector3(scale, scale, scale);
                imposterT.SetParent(tempT);

                // SetSpeedBased makes imposterHideSpeed a rate, so larger imposters take longer to
                // vanish.
                seq.Insert(0, imposterT.DOScale(Vector3.zero, imposterHideSpeed).SetSpeedBased(true));

                oilP.HideParticle();
            }

            // The root and all its imposters are destroyed once every shrink has ended.
            seq.Play().OnComplete(() => Destroy(tempObj));
            return tempT;
        }
    }
}
