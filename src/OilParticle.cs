/*
 * Runs one pooled oil blob from spawn to hide, stepping once per fixed update in a micro coroutine
 * that ShowParticle starts. While the body stays kinematic, the blob grows and brightens in place.
 * Once other code makes the body non-kinematic, the blob turns white and shrinks every step. When
 * it reaches the shared FloorReference line, it stops simulating, rests on that line and shrinks
 * at the floor rate. It hides itself once its sprite scale drops below shrinkHideScale, raising
 * OnHide with its Id. It lowers the static OilSpawner.ActiveParticleCount at the floor hit, or
 * when the run ends without one.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Brinonor.OilHunt2
{
    public class OilParticle : MonoBehaviour
    {
        /// <summary>
        /// World y of the floor line, shared by every blob and compared against each blob's lower
        /// edge.
        /// </summary>
        public static float FloorReference;

        [SerializeField] protected Rigidbody2D body;
        [SerializeField] protected CircleCollider2D circle;
        [SerializeField] protected SpriteRenderer sprite;

        /// <summary>
        /// Min (x) and max (y) of the final sprite scale factor, picked again on each ShowParticle.
        /// </summary>
        [SerializeField] protected Vector2 finalScaleRange;
        /// <summary>
        /// Min and max seconds that the kinematic growth takes to reach the final scale, picked on
        /// each show.
        /// </summary>
        [SerializeField] protected Vector2 scaleUpTimeRange;
        [SerializeField] protected float shrinkSpeed;

        [SerializeField] protected AnimationCurve shrinkCurve;
        [SerializeField] protected AnimationCurve colorCurve;

        [Header("Shrinking")]
        [SerializeField] protected float startScale = 0.3f;
        [SerializeField] protected float shrinkHideScale = 0.1f;
        [SerializeField] protected float velocityOvershootHide = 20f;
        [SerializeField] protected float floorTime = 0.5f;
        [SerializeField] protected float floorShrink = 0.5f;

        private float enableTime;
        private bool hasScaleRef;

        /// <summary>
        /// Transform scale captured on the first show only, so later shows, which set the scale to
        /// scaleRef times startScale, don't compound it.
        /// </summary>
        private Vector3 scaleRef;
        private float finalScale;
        private float scaleUpTime;

        private Transform spriteT;

        public event Action<int, bool> OnHide;
        public event Action<OilParticle> OnFloorHit;
        public SpriteRenderer Sprite
        {
            get { return sprite; }
        }

        public Rigidbody2D Body
        {
            get { return body; }
        }

        public bool InPlayer { get; set; }

        /// <summary>
        /// Collider radius times the root's x scale; the sprite child's scale is left out, so this
        /// value stays fixed while the sprite shrinks.
        /// </summary>
        public float Size
        {
            get { return circle.radius * transform.localScale.x; }
        }

        private int uId;
        public int Id
        {
            get { return uId; }
            set
            {
                uId = value;
                // Renames the GameObject so the id given by the caller shows in the hierarchy.
                gameObject.name = "Oil " + value;
            }
        }

        /// <summary>
        /// Resets a pooled blob for a new run: a fresh random size and growth time, a black sprite,
        /// and a kinematic body moved to startPosition, followed by activation and the update
        /// coroutine.
        /// </summary>
        public void ShowParticle(Vector3 startPosition)
        {
            if (!hasScaleRef)
            {
                scaleRef = transform.localScale;
                hasScaleRef = true;
            }

            finalScale = UnityEngine.Random.Range(finalScaleRange.x, finalScaleRange.y);
            scaleUpTime = UnityEngine.Random.Range(scaleUpTimeRange.x, scaleUpTimeRange.y);

            transform.localScale = scaleRef * startScale;
            enableTime = Time.time;
            sprite.color = new Color(0f, 0f, 0f, 1f);
            sprite.sortingOrder = 0;

            spriteT = sprite.transform;

            body.MovePosition(startPosition);
            body.simulated = true;
            body.isKinematic = true;
            InPlayer = false;
            gameObject.SetActive(true);

            // Runs on UniRx's fixed-update loop, so each yield lasts one physics step, matching
            // the Time.fixedDeltaTime used in the shrink.
            UniRx.MainThreadDispatcher.StartFixedUpdateMicroCoroutine(ParticleUpdate());
        }

        public IEnumerator ParticleUpdate()
        {
            if (gameObject == null)
            {
                OilSpawner.ActiveParticleCount--;
                yield break;
            }

            // The growth phase lasts while the body is kinematic; switching the body to dynamic
            // from outside ends it.
            while (body != null && body.isKinematic)
            {
                // Example: enableTime 10, Time.time 10.25 and scaleUpTime 0.5 give scaleT 0.5;
                // with startScale 0.3 and finalScale 0.9, the sprite gets 0.6 times scaleRef.
                float scaleT = (Time.time - enableTime) / scaleUpTime;
                scaleT = Mathf.Clamp01(scaleT);

                spriteT.localScale = Mathf.Lerp(startScale, finalScale, scaleT) * scaleRef;

                float colorVal = colorCurve.Evaluate(scaleT);
                sprite.color = new Color(colorVal, colorVal, colorVal, 1f);

                yield return null;
            }

            if (body == null)
            {
                OilSpawner.ActiveParticleCount--;
                yield break;
            }

            bool clearedParticleCount = false;

            // Released blobs draw above unreleased ones (order 0) and switch to plain white.
            sprite.sortingOrder = 5;
            sprite.color = new Color(1f, 1f, 1f, 1f);

            Transform T = transform;
            GameObject GO = gameObject;

            while (GO != null && GO.activeSelf)
            {
                Vector3 pos = T.position;
                float size = Size;

                // Tests the lower edge with a 10% margin on the size; the branch clears simulated
                // itself, so it cannot repeat while the body stays unsimulated.
                if (!InPlayer && pos.y - size * 1.1f <= FloorReference && body.simulated)
                {
                    OilSpawner.ActiveParticleCount--;
                    clearedParticleCount = true;

                    body.simulated = false;
                    body.isKinematic = true;
                    if (OnFloorHit != null) OnFloorHit(this);
                }

                float scale = spriteT.localScale.x;
                float useShrinkSpeed = body.simulated ? shrinkSpeed : floorShrink;
                // Example: scale 0.5, a curve value of 1, shrinkSpeed 2 and fixedDeltaTime 0.02
                // give 0.46 after one step.
                scale -= Time.fixedDeltaTime * shrinkCurve.Evaluate(scale) * useShrinkSpeed;
                spriteT.localScale = new Vector3(scale, scale, scale);

                if (!body.simulated)
                {
                    // Keeps a floored blob resting on the line as it shrinks, lifting it by 0.45
                    // of its scaled radius.
                    pos.y = FloorReference + circle.radius * scale * 0.45f;
                    T.position = pos;
                }

                if (scale < shrinkHideScale)
                {
                    HideParticle(false);
                    break;
                }

                yield return null;
            }

            // A blob that shrank away or was deactivated before touching the floor is taken off
            // the count here instead.
            if (!clearedParticleCount)
            {
                OilSpawner.ActiveParticleCount--;
            }
        }

        public void HideParticle(bool player = false)
        {
            // Deactivating the object ends the update loop at its next step; OnHide then passes
            // the Id and the player flag.
            gameObject.SetActive(false);
            if (OnHide != null) OnHide(Id, player);
        }
    }
}
