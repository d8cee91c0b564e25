using UnityEngine;
using UnityToolbag;
using Spine.Unity;
using SpineExtensions;
using DarkTonic.MasterAudio;
using System;
using System.Linq;
using UniRx;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// Handles the player catcher group, including Spine animations.
    /// </summary>
    public class PlayerCatcher : MonoBehaviour
    {
        /// <summary>
        /// Track 0 carries the upper body; legs and fattening run on their own tracks so they can
        /// be layered over it.
        /// </summary>
        public const int TRACK_LEGS = 1;
        public const int TRACK_FATTEN = 2;

        /// <summary>
        /// Spine event names are matched exactly and are case sensitive, so these must equal the
        /// names in the skeleton data.
        /// </summary>
        public const string EVT_FOOTSTEPS = "footsteps";
        public const string EVT_SOUNDS = "sounds";

        #region Inspector Fields

        /// <summary>
        /// Trigger which tests if a refinery is in range of the catcher.
        /// </summary>
        [SerializeField]
        protected CircleCollider2D target;

        /// <summary>
        /// Monitors collisions for the target collider.
        /// </summary>
        [SerializeField]
        protected CollisionHelper targetActual;

        /// <summary>
        /// Helper which pulls trailing oil towards the catcher.
        /// </summary>
        [SerializeField]
        protected PointEffector2D effector;

        /// <summary>
        /// Offset of the refinery target trigger relative to catcher transform.
        /// </summary>
        [SerializeField]
        protected Vector2 targetOffset;

        /// <summary>
        /// The point in space where the oil pipe tip will be.
        /// </summary>
        [SerializeField]
        protected Transform pipeSpawn;

        /// <summary>
        /// The part of the character which the oil pipe should follow.
        /// </summary>
        [SerializeField]
        protected Transform spawnFollow;

        /// <summary>
        /// Skeleton graphics for the player catcher.
        /// </summary>
        [SerializeField]
        protected SkeletonAnimation spineSprite;

        /// <summary>
        /// Sorting layer for the leg renderers.  Used to send them to back when panning.
        /// </summary>
        [SortingLayerAttribute]
        [SerializeField]
        protected int legLayer = 0;

        /// <summary>
        /// Mesh renderers for the legs.  Have to set SortingLevel on these.
        /// </summary>
        [SerializeField]
        protected MeshRenderer[] legRenderers;

        /// <summary>
        /// Animations for the player.
        /// </summary>
        [Header("Animations")]
        public AnimList anims;

        /// <summary>
        /// Ratio of verticle position which is used to center target circle.
        /// </summary>
        [Range(0.1f, 1f)]
        [SerializeField]
        protected float targetRatio = 0.5f;

        /// <summary>
        /// Speed above this is considered moving by animation system.
        /// </summary>
        [Tooltip("Speed above this is considered moving by animation system")]
        [SerializeField]
        protected float animIsMoveSpeed = 0.1f;

        /// <summary>
        /// Time in seconds between input release and brake animation start.
        /// </summary>
        [SerializeField]
        protected float brakeWaitTime = 0.1f;

        /// <summary>
        /// Whether to play slow running anim under braking animation.
        /// </summary>
        [SerializeField]
        protected bool brakeWithSlowAnim = true;

        /// <summary>
        /// Sound for footsteps.
        /// </summary>
        [Header("Sounds")]
        [DarkTonic.MasterAudio.SoundGroupAttribute]
        [SerializeField]
        protected string soundFootstep = null;

        #endregion

        public event Action<Collider2D> OnTrigger;
        public event Action<Collider2D> OnTriggerStay;
        public event Action<Collider2D> OnTriggerExit;

        public float MinMoveSpeed
        {
            get
            {
                return animIsMoveSpeed;
            }
        }

        public PointEffector2D Effector
        {
            get
            {
                return effector;
            }
        }

        public SkeletonAnimation SpineSprite
        {
            get
            {
                return spineSprite;
            }
        }

        public Transform PipeSpawn
        {
            get
            {
                return pipeSpawn;
            }
        }

        public Transform PipeFollow
        {
            get
            {
                return spawnFollow;
            }
        }

        public Vector3 PipeOffset { get; protected set; }

        public bool FlipX
        {
            get
            {
                return spineSprite.skeleton.FlipX;
            }
            set
            {
                spineSprite.skeleton.FlipX = value;
            }
        }

        /// <summary>
        /// A change of aiming state only flags a refresh; the new pose is picked on the next Move
        /// while IsAnimateMove is set.
        /// </summary>
        public bool IsAiming
        {
            get
            {
                return isAiming;
            }
            set
            {
                if (value != isAiming)
                {
                    ForceAnimRefresh = true;
                }
                isAiming = value;
            }
        }
        bool isAiming;

        Transform T;

        /// <summary>
        /// Vertical position for center of the refinery target trigger.
        /// </summary>
        public float TargetRatio
        {
            get
            {
                return targetRatio;
            }
        }

        public Vector2 TargetOffset
        {
            get
            {
                return targetOffset;
            }
        }

        /// <summary>
        /// World position for center of the refinery target trigger.
        /// </summary>
        public Vector3 TargetCenter
        {
            get
            {
                return transform.position + new Vector3(target.offset.x, target.offset.y, 0f);
            }
        }

        /// <summary>
        /// Radius of the refinery target trigger.
        /// </summary>
        public float TargetRadius
        {
            get
            {
                return target.radius;
            }
        }

        void Start()
        {
            CanMove = true;
            CanMoveForward = true;
            CanMoveBackward = true;

            // Captured once at start, with z dropped so the pipe offset stays in the 2D plane.
            var offset = PipeSpawn.position - transform.position;
            offset.z = 0f;
            PipeOffset = offset;

            // Each frame the follow bone moves, the pipe tip copies its position and rotation; the
            // subscription ends when this object is destroyed.
            spawnFollow.ObserveEveryValueChanged(t => t.position)
                .TakeUntilDestroy(this)
                .Subscribe(tPos =>
                {
                    pipeSpawn.position = tPos;
                    pipeSpawn.rotation = spawnFollow.rotation;
                });

            // Setup animation objects.
            foreach (SpineAnim anim in new SpineAnim[]
            {
                anims.idle, anims.idleNoPipe, anims.pipeExpand, anims.pipeDrop, anims.loseStart,
                anims.loseLoop, anims.exhausted, anims.exhaustedLoop, anims.mouthOpen,
                anims.mouthOpenLoop, anims.mouthClose, anims.run,
                anims.runSlow, anims.runLegsForward, anims.runLegsBackward, anims.runAim,
                anims.runAimBackward, anims.walk, anims.walkLegsForward, anims.walkLegsBackward,
                anims.legsStop, anims.exhaustedUpper, anims.exhaustedForward, anims.exhaustedBackward,
                anims.fatten, anims.brakeRun, anims.brakeForward, anims.brakeBackward, anims.balloonHang,
                anims.balloonJump, anims.balloonDismount,
                anims.beachHappy, anims.beachHappy2, anims.beachSad,
                anims.grabHose, anims.oilDepositIntro, anims.oilDeposit
            })
            {
                // Every SpineAnim must resolve against the skeleton data before use, so an entry
                // added to AnimList has to be listed here too.
                anim.FillData(spineSprite.skeleton.Data);
            }

            spineSprite.AnimationState.Event += HandleAnimationEvent;

            if (targetActual != null)
            {
                targetActual.OnTrigger += HandleForwardTrigger;
                targetActual.OnTriggerStay += HandleForwardTriggerStay;
                targetActual.OnTriggerExit += HandleForwardExit;
            }
        }

        /// <summary>
        /// Handlers are removed here because the animation state and the collision helper can
        /// outlive this component.
        /// </summary>
        void OnDestroy()
        {
            spineSprite.AnimationState.Event -= HandleAnimationEvent;

            if (targetActual != null)
            {
                targetActual.OnTrigger -= HandleForwardTrigger;
                targetActual.OnTriggerStay -= HandleForwardTriggerStay;
                targetActual.OnTriggerExit -= HandleForwardExit;
            }
        }

        /// <summary>
        /// Lower left bounds of the catcher sub-objects.
        /// </summary>
        public Vector2 BoundsMin { get; protected set; }

        /// <summary>
        /// Upper right bounds of the catcher sub-objects.
        /// </summary>
        public Vector2 BoundsMax { get; protected set; }

        /// <summary>
        /// Gather the bounds of the catcher's mesh renderers, relative to the catcher origin.
        /// </summary>
        public void BuildBounds()
        {
            // Starts inverted so the first renderer sets both corners; with no child renderers the
            // bounds stay at these extremes minus the origin.
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue);
            Vector3 max = new Vector3(float.MinValue, float.MinValue);

            MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer r in renderers)
            {
                Bounds bounds = r.bounds;
                min = Vector3.Min(bounds.min, min);
                max = Vector3.Max(bounds.max, max);
            }

            Vector3 origin = transform.position;
            // Stored relative to the origin, so the result stays valid after the catcher moves, as
            // long as it does not rotate or scale.
            max -= origin;
            min -= origin;

            BoundsMax = max;
            BoundsMin = min;
        }

        /// <summary>
        /// Random choice between the two happy beach sittings.
        /// </summary>
        public SpineAnim RandomHappy
        {
            get
            {
                // Random.Range with int arguments excludes the upper bound, so this yields 0 or 1
                // with equal odds.
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    return anims.beachHappy;
                }
                else
                {
                    return anims.beachHappy2;
                }
            }
        }

        void HandleAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event evt)
        {
            // Both checks run, so one event may trigger both sounds if the names ever match.
            if (evt.Data.Name.Equals(EVT_FOOTSTEPS))
            {
                MasterAudio.PlaySound(soundFootstep);
            }
            if (evt.Data.Name.Equals(EVT_SOUNDS))
            {
                // The sound group name travels in the event's string payload.
                MasterAudio.PlaySound(evt.String);
            }
        }

        /// <summary>
        /// Initialize the player object.
        /// </summary>
        public void Setup(GameManagerBase manager)
        {
            // Must run before the first Move, which reads T, settings and manager.
            this.manager = manager;

            BuildBounds();
            T = transform;

            settings = GameSettings.Instance;
            MoveSpeed = 0f;
            IsAnimateMove = true;
            IsAnimateUpperBody = true;
            IsFaceDirection = true;
            ForceAnimRefresh = false;
            AnimTimeScale = 1f;
        }

        /// <summary>
        /// Move background meshes so they are behind the ground layers so we can pan
        /// them properly.
        /// </summary>
        public void SetLegLayers()
        {
            foreach (MeshRenderer mr in legRenderers)
            {
                mr.sortingLayerID = legLayer;
            }
        }

        /// <summary>
        /// Whether player input should move the object.
        /// </summary>
        public bool CanMove { get; set; }

        /// <summary>
        /// Whether player is allowed to move forward.
        /// </summary>
        public bool CanMoveForward { get; set; }

        /// <summary>
        /// Whether player is allowed to move backward.
        /// </summary>
        public bool CanMoveBackward { get; set; }

        /// <summary>
        /// Extents for horizontal travel.
        /// </summary>
        public Vector2 MoveLimits { get; set; }

        /// <summary>
        /// Current player move speed.
        /// </summary>
        public float MoveSpeed { get; set; }

        private float animTimeScale;

        public float AnimTimeScale
        {
            get
            {
                return animTimeScale;
            }
            set
            {
                animTimeScale = value;
                // The state can still be null before the skeleton initialises; the value is then
                // only stored.
                if (spineSprite.state != null)
                {
                    var upper = SpineSprite.state.GetCurrent(0);
                    var legs = SpineSprite.state.GetCurrent(TRACK_LEGS);
                    if (legs != null)
                    {
                        legs.TimeScale = value;
                    }
                    // The upper body keeps its own rate while another system drives it.
                    if (upper != null && IsAnimateUpperBody)
                    {
                        upper.TimeScale = value;
                    }
                }
            }
        }

        /// <summary>
        /// Whether to set animations based on movement.
        /// </summary>
        public bool IsAnimateMove { get; set; }

        /// <summary>
        /// Whether to set upper body animations based on movement.
        /// </summary>
        public bool IsAnimateUpperBody { get; set; }

        /// <summary>
        /// Whether to flip player direction based on movement direction.
        /// </summary>
        public bool IsFaceDirection { get; set; }

        /// <summary>
        /// Used to force an animation refresh.
        /// </summary>
        public bool ForceAnimRefresh { get; set; }

        /// <summary>
        /// Whether player is braking.  Not quite the same as the braking animation so that
        /// deceleration can happen before the animation change.
        /// </summary>
        public bool IsBraking { get; protected set; }

        GameSettings settings;

        GameManagerBase manager;

        /// <summary>
        /// Move the player.
        /// </summary>
        /// <param name="inputSpeed">Forward or backward speed.</param>
        /// <param name="multiplier">Level difficulty to apply.</param>
        /// <returns>Move amount, which the level will pan by.</returns>
        public Vector3 Move(float inputSpeed, float multiplier, bool isStopping)
        {
            // Difficulty scales acceleration only when not braking, so brakes feel the same at
            // every level. With input 10, multiplier 1.5 and deltaTime 0.02, move is 0.3.
            float move = inputSpeed * (isStopping ? 1f : multiplier) * Time.deltaTime;
            float newMoveSpeed = MoveSpeed + move;

            // The cap is brakeSpeed while braking and moveSpeed times multiplier otherwise.
            float speedLimit = isStopping ? settings.movement.brakeSpeed : settings.movement.moveSpeed;
            if (!isStopping)
                speedLimit *= multiplier;

            newMoveSpeed = Mathf.Clamp(newMoveSpeed, -speedLimit, speedLimit);
            // Braking may reduce speed to zero but never push it past zero in the opposite
            // direction.
            if (isStopping)
            {
                // Don't slow player below 0 kph while braking.
                if (MoveSpeed > 0f && newMoveSpeed < 0f)
                {
                    newMoveSpeed = 0f;
                }
                if (MoveSpeed < 0f && newMoveSpeed > 0f)
                {
                    newMoveSpeed = 0f;
                }
            }

            // While braking, speeds inside the dead zone snap to zero so tiny drift does not count
            // as movement or play a run animation.
            if (isStopping && (Mathf.Abs(newMoveSpeed) <= animIsMoveSpeed))
            {
                newMoveSpeed = 0f;
            }

            float oldSpeed = MoveSpeed;
            MoveSpeed = newMoveSpeed;

            Vector3 moveAmount = new Vector3(MoveSpeed, 0f, 0f);
            // MoveSpeed is units per second, so one frame's offset is speed times deltaTime.
            moveAmount *= Time.deltaTime;
            // Sometimes we get NaN values which we want to ignore.
            if (float.IsNaN(moveAmount.x))
            {
                moveAmount.x = 0f;
            }

            // Enforce level bounds.
            Vector3 newPosition = T.position + moveAmount;
            // MoveLimits.x is the minimum and y the maximum world x.
            newPosition.x = Mathf.Clamp(newPosition.x, MoveLimits.x, MoveLimits.y);

            // Enforce movement lockouts.
            if (!CanMoveForward && (newPosition.x > T.position.x) ||
                !CanMoveBackward && (newPosition.x < T.position.x) ||
                !CanMove)
            {
                // Speed is zeroed only when the blocked direction matches the current speed;
                // otherwise the position holds but speed is kept.
                if (!CanMoveForward && MoveSpeed > 0f ||
                    !CanMoveBackward && MoveSpeed < 0f ||
                    !CanMove)
                {
                    MoveSpeed = 0f;
                    move = 0f;
                    // Refresh only when actually stopping from motion, so the idle animation
                    // starts.
                    ForceAnimRefresh = Mathf.Abs(oldSpeed) > 0f;
                }
                newPosition = T.position;
            }

            // Only pan if not colliding with level bounds.
            moveAmount = newPosition - T.position;
            T.position = newPosition;

            // Set animations
            if (IsAnimateMove)
            {
                AnimateMove(oldSpeed, move);
            }

            return moveAmount;
        }

        /// <summary>
        /// Refresh the running/idle animation on the upper body.
        /// </summary>
        public Spine.TrackEntry RefreshTopAnim()
        {
            SpineAnim anim = anims.idleNoPipe;
            float moveSpeed = Math.Abs(MoveSpeed);
            bool hasMoveSpeed = moveSpeed > animIsMoveSpeed;
            if (hasMoveSpeed)
            {
                // At or below slowRunSpeed the slow run is used.
                anim = moveSpeed > settings.movement.slowRunSpeed ? anims.run : anims.runSlow;
            }
            return SetAnim(0, anim, true);
        }

        /// <summary>
        /// Set player movement animations.
        /// </summary>
        void AnimateMove(float oldSpeed, float inputSpeed)
        {
            float absMoveSpeed = Mathf.Abs(MoveSpeed);
            bool hasMoveSpeed = absMoveSpeed > animIsMoveSpeed;
            bool hasOldMoveSpeed = Mathf.Abs(oldSpeed) > animIsMoveSpeed;

            bool isMovingForward = hasMoveSpeed && MoveSpeed > 0f;
            bool wasMovingForward = hasOldMoveSpeed && oldSpeed > 0f;

            bool isRunning = hasMoveSpeed && absMoveSpeed < settings.movement.slowRunSpeed;
            bool wasRunning = hasOldMoveSpeed && Mathf.Abs(oldSpeed) < settings.movement.slowRunSpeed;

            // Are we starting to brake?
            bool toggleBraking = (
                hasOldMoveSpeed &&
                hasMoveSpeed &&
                ((inputSpeed < 0) != (oldSpeed < 0)) &&
                Time.time >= manager.TouchLastTime + brakeWaitTime &&
                absMoveSpeed > settings.movement.slowRunSpeed
            );

            // Possibly un-toggle breaking animation.
            bool endBraking = IsBraking && (manager.IsTouching || !hasMoveSpeed);
            // Any change of moving, direction, speed band, braking or a forced refresh rebuilds
            // the animations; otherwise only the playback rate updates.
            bool changedAnim = (hasOldMoveSpeed != hasMoveSpeed) || wasMovingForward != isMovingForward || wasRunning != isRunning || toggleBraking || endBraking || ForceAnimRefresh;

            // Scale animation playback rate based on speed.
            float speed = 1;
            if (hasMoveSpeed)
            {
                // Speed is mapped to 0..1 of the top speed and then into the anim rate range. At
                // half top speed with a range of 0.5 to 1.5 the rate is 1.0. Lerp clamps, so
                // higher speeds stay at the maximum.
                speed = absMoveSpeed / settings.movement.moveSpeed;
                speed = Mathf.Lerp(settings.movement.minimumAnimSpeed, settings.movement.maximumAnimSpeed, speed);
            }
            AnimTimeScale = speed;

            Spine.TrackEntry currentAnim = null;
            Spine.TrackEntry legsAnim = null;
            if (spineSprite.state != null)
            {
                currentAnim = SpineSprite.state.GetCurrent(0);
                legsAnim = SpineSprite.state.GetCurrent(TRACK_LEGS);
            }

            // IsBraking is updated even when no animation change follows.
            if (toggleBraking)
            {
                IsBraking = true;
            }
            if (endBraking)
            {
                IsBraking = false;
            }

            if (!changedAnim)
            {
                return;
            }


            // Update upper anim sequence.
            if (IsFaceDirection && hasMoveSpeed && spineSprite.skeleton.FlipX == isMovingForward)
            {
                spineSprite.skeleton.FlipX = !isMovingForward;
            }

            SpineAnim[] upperAnim = new SpineAnim[] { IsAiming ? anims.idle : anims.idleNoPipe };
            SpineAnim[] lowerAnim = new SpineAnim[] { anims.legsStop };

            bool resetFatten = false;

            if (hasMoveSpeed)
            {
                if (IsFaceDirection)
                {
                    // Not touching or inertial breaking.
                    bool didClick = !manager.IsTouching;
                    if (!didClick && !endBraking)
                    {
                        bool sameDir = (inputSpeed > 0) == (MoveSpeed > 0);
                        didClick = !sameDir;
                    }

                    // With brakeWithSlowAnim, the slow run plays under the brake clip as a
                    // sequence.
                    if ((didClick && toggleBraking) || (IsBraking))
                    {
                        upperAnim =
                            brakeWithSlowAnim
                            ? new SpineAnim[] { anims.runSlow, anims.brakeRun }
                            : new SpineAnim[] { anims.brakeRun };
                    }
                    else
                    {
                        SpineAnim speedAnim = IsAiming ? anims.runAim : anims.run;
                        if (absMoveSpeed < settings.movement.slowRunSpeed)
                        {
                            speedAnim = anims.runSlow;
                        }
                        upperAnim = new SpineAnim[] { speedAnim };
                        resetFatten = hasOldMoveSpeed && isRunning != wasRunning && !endBraking;
                    }
                }
                else
                {
                    // Without facing the move direction, only the legs show direction; which clip
                    // is forward or back depends on the current flip.
                    if (toggleBraking || IsBraking)
                    {
                        if (inputSpeed < 0)
                        {
                            lowerAnim = new SpineAnim[] { FlipX ? anims.brakeForward : anims.brakeBackward };
                        }
                        else
                        {
                            lowerAnim = new SpineAnim[] { FlipX ? anims.brakeBackward : anims.brakeForward };
                        }
                    }
                    else
                    {
                        if (inputSpeed < 0)
                        {
                            // Backpedal.
                            lowerAnim = new SpineAnim[]{ FlipX ? anims.runLegsForward : anims.runLegsBackward};
                        }
                        else
                        {
                            // Normal forward.
                            lowerAnim = new SpineAnim[] { FlipX ? anims.runLegsBackward : anims.runLegsForward };
                        }
                    }
                }
            }

            if (changedAnim)
            {
                if (IsFaceDirection)
                {
                    // Update leg animation sequence.
                    spineSprite.AnimationState.ClearTrack(TRACK_LEGS);
                    spineSprite.AnimationState.SetEmptyAnimation(TRACK_LEGS, 0f);

                    // resetFatten is passed as useAdd, so the first clip is queued after the
                    // current one instead of replacing it.
                    ExecuteAnim(0, upperAnim, true, resetFatten, currentAnim);
                }
                else
                {
                    ExecuteAnim(TRACK_LEGS, lowerAnim, true, false, legsAnim);
                    if (IsAnimateUpperBody)
                    {
                        ExecuteAnim(0, upperAnim, true, false, currentAnim);
                    }
                }
            }

            // The flag is consumed here, after it has been read for this frame.
            if (ForceAnimRefresh)
            {
                ForceAnimRefresh = false;
            }
        }

        void HandleForwardTrigger(Collider2D passCollider)
        {
            if (OnTrigger != null)
            {
                OnTrigger(passCollider);
            }
        }

        void HandleForwardTriggerStay(Collider2D passCollider)
        {
            if (OnTriggerStay != null)
            {
                OnTriggerStay(passCollider);
            }
        }

        void HandleForwardExit(Collider2D passCollider)
        {
            if (OnTriggerExit != null)
            {
                OnTriggerExit(passCollider);
            }
        }

        public Spine.TrackEntry SetAnim(int trackIndex, SpineAnim anim, bool loop)
        {
            return anim.SetAnim(trackIndex, spineSprite, loop);
        }

        public Spine.TrackEntry AddAnim(int trackIndex, SpineAnim anim, bool loop, float delay = 0f)
        {
            return anim.AddAnim(trackIndex, spineSprite, loop, delay);
        }

        /// <summary>
        /// Plays a sequence on one track; only the last clip loops. With check set, nothing happens
        /// if the final clip is already current or queued, which stops running loops restarting. An
        /// empty sequence throws when check is set.
        /// </summary>
        public void ExecuteAnim(
            int trackIndex,
            SpineAnim[] animSequence,
            bool check = false,
            bool useAdd = false,
            Spine.TrackEntry track = null
        )
        {
            if (track == null)
            {
                track = spineSprite.AnimationState.GetCurrent(trackIndex);
            }
            
            if (check)
            {
                // If the last anim in sequence is already the primary track, avoid resetting to start.
                SpineAnim targetAnim = animSequence[animSequence.Length - 1];
                if (IsAnimPlaying(trackIndex, targetAnim, track))
                {
                    return;
                }
            }

            int index = -1;
            foreach (SpineAnim a in animSequence)
            {
                ++index;
                bool isLast = animSequence.Length - 1 == index;
                if (index == 0)
                {
                    if (useAdd)
                        a.AddAnim(trackIndex, spineSprite, isLast);
                    else
                        a.SetAnim(trackIndex, spineSprite, isLast);
                }
                else
                {
                    AddAnim(trackIndex, a, isLast);
                }
            }
        }

        public bool IsAnimPlaying(int trackIndex, SpineAnim anim, Spine.TrackEntry track = null)
        {
            if (track == null)
            {
                track = spineSprite.AnimationState.GetCurrent(trackIndex);
            }

            // Walks the current entry and its queued Next entries, comparing by animation name.
            while (track != null)
            {
                var a = track.Animation;
                if (a != null && a.Name.Equals(anim.spineAnim.Name))
                {
                    return true;
                }
                track = track.Next;
            }
            return false;
        }

        /// <summary>
        /// Neat trick so that we can avoid setting like 30 animations
        /// from a list in the Inspector.
        /// </summary>
        [Serializable]
        public struct AnimList
        {
            public SpineAnim idle; // Idle with pipe in hand.
            public SpineAnim idleNoPipe; // Idle with no pipe.
            public SpineAnim pipeExpand; // Hand pipe transition.
            public SpineAnim pipeDrop; // Drop pipe.
            public SpineAnim loseStart; // Wrong destination tantrum.
            public SpineAnim loseLoop; // Wrong destination tantrum loop.
            public SpineAnim exhausted; // Pipe attached tantrum.
            public SpineAnim exhaustedLoop; // Pipe attached tantrum loop.
            public SpineAnim mouthOpen; // Deposit oil start.
            public SpineAnim mouthOpenLoop; // Deposit oil loop.
            public SpineAnim mouthClose; // Deposit oil loop.
            public SpineAnim run; // Run weapon to hip.
            public SpineAnim runSlow; // Slow run.
            public SpineAnim runLegsForward; // Run legs with upper body animations.
            public SpineAnim runLegsBackward; // Run backward with upper body animations.
            public SpineAnim runAim; // Run with weapon up.
            public SpineAnim runAimBackward; // Backwards running with weapon up.
            public SpineAnim walk; // Walk with weapon to hip.
            public SpineAnim walkLegsForward; // Walking legs with upper body animations.
            public SpineAnim walkLegsBackward; // Walking backwards legs with upper body animations.
            public SpineAnim legsStop; // Stop moving shuffle.
            public SpineAnim exhaustedUpper; // Exhausted while running.
            public SpineAnim exhaustedForward; // Exhausted forward running legs.
            public SpineAnim exhaustedBackward; // Exhausted backward running legs.
            public SpineAnim fatten; // Full of oil fattening.
            public SpineAnim brakeRun; // Running and braking with backpack.
            public SpineAnim brakeForward; // Braking forward.
            public SpineAnim brakeBackward; // Braking backward.
            public SpineAnim balloonHang; // Hook player to balloon.
            public SpineAnim balloonJump; // Processing balloon.
            public SpineAnim balloonDismount; // Hooking down from balloon.
            public SpineAnim beachHappy; // Claimed refinery.
            public SpineAnim beachHappy2; // Claimed refinery.
            public SpineAnim beachSad; // Deposit failure.
            public SpineAnim grabHose; // Oil source level pick up pipe.
            public SpineAnim oilDepositIntro; // Oil source level deposit start.
            public SpineAnim oilDeposit; // Oil source level deposit.
        }
    }

}
