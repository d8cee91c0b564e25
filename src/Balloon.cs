/*
 * Drives a Spine-animated balloon that a hose attaches to. Body animations run on track 0, and a
 * looping burn animation on track 1 is set or cleared depending on whether the balloon is
 * connected. Start resolves each configured animation against the skeleton data before the play
 * methods use them. Ride and suction sequences report back through handlers attached to Spine
 * track entries, and each handler removes itself after its first call. The class also fades a
 * MasterAudio burner sound, parents a player transform to an attach point, and tweens an oil
 * display's fill with DOTween while turning deposit or suction particle systems on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;
using DarkTonic.MasterAudio;
using DG.Tweening;

namespace Brinonor.OilHunt2
{
    public class Balloon : MonoBehaviour
    {
        //Input
        [SerializeField]
        protected SpriteFill oilDisplay;
        [SerializeField]
        protected SkeletonAnimation spine;
        [SerializeField]
        protected ParticleSystem oilDeposit;
        [SerializeField]
        protected ParticleSystem oilSuction;
        [SerializeField]
        protected Transform playerAttachTarget;
        /// <summary>
        /// The offset is 2D; PlayerAttachOffset widens it to a Vector3 with z set to 0 before
        /// adding it to the balloon's position.
        /// </summary>
        [SerializeField]
        protected Vector2 playerAttachOffset;

        //Sound
        [Header("Sound")]
        [DarkTonic.MasterAudio.SoundGroup()]
        [SerializeField]
        protected string burnerSound;
        /// <summary>
        /// Length in seconds of the burner clip. PlayBurnerSound caps its fades to this value and
        /// seeks relative to the clip's end.
        /// </summary>
        [SerializeField]
        protected float soundDuration;

        // Animations
        [Header("Animations")]
        [UnityToolbag.Reorderable]
        [SerializeField]
        protected SpineExtensions.SpineAnim[] animAttachHose;
        [UnityToolbag.Reorderable]
        [SerializeField]
        protected SpineExtensions.SpineAnim[] animDetachHose;
        [UnityToolbag.Reorderable]
        [SerializeField]
        protected SpineExtensions.SpineAnim[] animHoseRide;
        [UnityToolbag.Reorderable]
        [SerializeField]
        protected SpineExtensions.SpineAnim[] animHoseDismount;
        [SerializeField]
        protected SpineExtensions.SpineAnim animBurn;
        [SerializeField]
        protected SpineExtensions.SpineAnim animIdleConnected;
        [SerializeField]
        protected SpineExtensions.SpineAnim animIdleDisconnected;
        [SerializeField]
        protected SpineExtensions.SpineAnim animIdleDismounted;
        [SerializeField]
        protected SpineExtensions.SpineAnim animRecieveOil;
        [SerializeField]
        protected SpineExtensions.SpineAnim animOilSuction;
        [SerializeField]
        protected SpineExtensions.SpineAnim animOilDeposit;

        /// <summary>
        /// Track index for the burn overlay. Keeping it off track 0 lets PlayIdle and
        /// PlayAttachHose clear or restart it without interrupting the body animation.
        /// </summary>
        const int trackBurn = 1;

        /// <summary>
        /// Only read through BlowOilEventTime; this class uses it nowhere else.
        /// </summary>
        [SerializeField]
        protected float blowOilTime;
        /// <summary>
        /// Seconds DOTween waits before draining the display in AnimateOilFill. The fill has
        /// already been snapped to full, so it shows full during the wait.
        /// </summary>
        [SerializeField]
        protected float oilSuctionDelay = 0.1f;
        /// <summary>
        /// Seconds DOTween waits before filling the display in AnimateOilFill. The fill has already
        /// been snapped to empty, so it shows empty during the wait.
        /// </summary>
        [SerializeField]
        protected float oilDepositDelay = 0.1f;

        //Public
        public Vector3 PlayerAttachOffset
        {
            get
            {
                return new Vector3(playerAttachOffset.x, playerAttachOffset.y, 0);
            }
        }

        public Vector3 PlayerAttachPosition
        {
            get
            {
                return transform.position + PlayerAttachOffset;
            }
        }

        public float BlowOilEventTime
        {
            get
            {
                return blowOilTime;
            }
        }

        /// <summary>
        /// Length of the first ride step, which PlayMonsterRide plays once before it loops the
        /// second step.
        /// </summary>
        public float HoseRideTime
        {
            get
            {
                return animHoseRide[0].spineAnim.Duration;
            }
        }

        public float DepositOilTime
        {
            get
            {
                // Resolves the deposit animation on demand when it is still null, so this can be
                // read even if Start has not run yet.
                if(animOilDeposit.spineAnim == null)
                {
                    animOilDeposit.FillData(spine.skeleton.Data);
                }
                
                return animOilDeposit.spineAnim.Duration;
            }
        }

        /// <summary>
        /// Hides both particle objects until AnimateOilFill turns one on, then resolves every
        /// animation once against the skeleton data.
        /// </summary>
        void Start()
        {
            oilDeposit.gameObject.SetActive(false);
            oilSuction.gameObject.SetActive(false);


            //Get each spine animation time.
            var allAnims = new List<SpineExtensions.SpineAnim>();
            allAnims.AddRange(animAttachHose);
            allAnims.AddRange(animDetachHose);
            allAnims.AddRange(animHoseRide);
            allAnims.AddRange(animHoseDismount);
            allAnims.AddRange( new[] { animBurn, animIdleConnected, animIdleDisconnected, animIdleDismounted, animRecieveOil, animOilSuction, animOilDeposit } );

            foreach(var anim in allAnims)
            {
                anim.FillData(spine.skeleton.Data);
            }
        }

        /// <summary>
        /// Fades the burner clip over at most soundDuration seconds. Rising starts at the clip's
        /// beginning at full volume and fades out; falling seeks so that the fade-in ends with the
        /// clip. Example: with soundDuration 3 and duration 1 while falling, it jumps to 2 s and
        /// fades 0 to 1 over the last second. A duration of 5 is first capped to 3, so it starts at
        /// 0.
        /// </summary>
        public void PlayBurnerSound( bool isRising, float duration)
        {
            duration = Mathf.Min(soundDuration, duration);

            float fromVol = isRising ? 1 : 0;
            float toVol = isRising ? 0 : 1;


            PlaySoundResult soundResult = MasterAudio.PlaySound(burnerSound, 1, null);


            // MasterAudio returned no result, so there is no variation to seek or fade.
            if(soundResult == null)
            {
                return;
            }

            float time = isRising ? 0 : soundDuration - duration;

            soundResult.ActingVariation.JumpToTime(time);
            soundResult.ActingVariation.AdjustVolume(fromVol);
            soundResult.ActingVariation.FadeToVolume(toVol, duration);

        }

        /// <summary>
        /// Loops the connected or disconnected idle on track 0. The burn overlay runs only while
        /// disconnected.
        /// </summary>
        public void PlayIdle( bool isConnected)
        {
            var anim = isConnected ? animIdleConnected : animIdleDisconnected;

            anim.SetAnim(0, spine, true);


            //Anim burn detects these states
            if (isConnected)
            {
                spine.AnimationState.ClearTrack(trackBurn);
            }
            else
            {
                animBurn.SetAnim(trackBurn, spine, true);
            }
        }

        /// <summary>
        /// Plays the attach or detach sequence on track 0 and applies the same burn-overlay rule as
        /// PlayIdle: cleared when attached, looping when detached.
        /// </summary>
        public void PlayAttachHose(bool isAttached)
        {
            var anims = isAttached ? animAttachHose : animDetachHose;

            anims.PlaySequence(0, spine);
            
            //Anim burn detects these states
            if (isAttached)
            {
                spine.AnimationState.ClearTrack(trackBurn);
            }
            else
            {
                animBurn.SetAnim(trackBurn,spine, true);
            }
        }

        /// <summary>
        /// Dismounting plays the dismount sequence and never invokes onRide. Riding needs at least
        /// two ride animations: index 0 plays once, and when it completes, index 1 loops and onRide
        /// fires.
        /// </summary>
        public void PlayMonsterRide(bool isRiding, Action onRide = null)
        {

            if (!isRiding)
            {
                animHoseDismount.PlaySequence(0, spine);
                return;
            }

            //Callbacks for animations
            Spine.AnimationState.TrackEntryDelegate handleRideComlplete = null;
            handleRideComlplete = delegate (TrackEntry entry) {
                // Unsubscribes first, so the handler runs only for the first completion of this
                // entry.
                entry.Complete -= handleRideComlplete;

                //Start the next anim in a loop.
                animHoseRide[1].SetAnim(0, spine, true);

                if(onRide != null)
                {
                    onRide();
                }
                else
                {
                    return;
                }

            };


            //Play the first animation
            var rideEntry = animHoseRide[0].SetAnim(0, spine, false);
            rideEntry.Complete += handleRideComlplete;

        }

        /// <summary>
        /// A false argument does nothing; it does not stop a receive animation that is already
        /// playing.
        /// </summary>
        public void PlayOilRecieve( bool doRecieve)
        {
            if (!doRecieve)
                return;

            animRecieveOil.SetAnim(0, spine, false);
        }

        /// <summary>
        /// Plays the receive animation, then queues suction after it on track 0. oilEvt is called
        /// on the first Spine event raised by the suction entry. The handler then unsubscribes
        /// itself, so later events in the same animation are ignored.
        /// </summary>
        public void PlayOilSuction( Action oilEvt )
        {
            //Callbacks for animations
            Spine.AnimationState.TrackEntryEventDelegate handleEvt = null;
            handleEvt = (TrackEntry entry, Spine.Event evt) =>
            {
                entry.Event -= handleEvt;

                //Call the callback if there is one.
                if (oilEvt != null)
                    oilEvt();
            };

            var recieveTrack = animRecieveOil.SetAnim(0, spine, false);
            var suctionTrack = animOilSuction.AddAnim(0, spine, false);

            suctionTrack.Event += handleEvt;
        }

        /// <summary>
        /// Deposit plays once, then the connected idle is queued behind it to loop. The burn track
        /// is left as it was.
        /// </summary>
        public void PlayOilDeposit()
        {
            animOilDeposit.SetAnim(0, spine, false);

            animIdleConnected.AddAnim(0, spine, true);
        }

        /// <summary>
        /// Does nothing when no attach target is assigned. Detaching re-parents to the scene root,
        /// and Unity's SetParent keeps the world position by default.
        /// </summary>
        public void AttachPlayer( Transform playerTransform, bool attach )
        {
            if (playerAttachTarget == null)
            {
                return;
            }

            if (attach)
            {
                playerTransform.SetParent(playerAttachTarget);
            }
            else
            {
                playerTransform.SetParent(null);
            }
        }

        /// <summary>
        /// Reads 0 and ignores writes when no oil display is assigned.
        /// </summary>
        public float Fill
        {
            get
            {
                if (oilDisplay == null)
                    return 0;

                return oilDisplay.FillAmount;
            }
            set
            {
                if (oilDisplay == null)
                    return;

                oilDisplay.FillAmount = value;
            }
        }

        /// <summary>
        /// Snaps the display to the start value, then tweens it linearly to the end value after the
        /// matching delay. Filling plays the deposit particles and hides them when the tween
        /// completes; draining starts the suction particles.
        /// </summary>
        public void AnimateOilFill( bool toFull, float time )
        {
            if (toFull)
            {
                oilDeposit.gameObject.SetActive(true);
                oilDeposit.Play();

                oilDisplay.FillAmount = 0;
                DOTween.To(() => oilDisplay.FillAmount, (fill) => oilDisplay.FillAmount = fill, 1, time).SetEase(Ease.Linear).SetDelay(oilDepositDelay).OnComplete(
                                                                                                                     () =>
                                                                                                                     {
                                                                                                                         oilDeposit.gameObject.SetActive(false);
                                                                                                                     }
                                                                                                                     ).PlayForward();
            }
            else
            {
                oilSuction.gameObject.SetActive(true);
                oilSuction.Play();
                oilDisplay.FillAmount = 1;
                DOTween.To(() => oilDisplay.FillAmount, (fill) => oilDisplay.FillAmount = fill, 0, time).SetDelay(oilSuctionDelay).SetEase(Ease.Linear).PlayForward();
            }

        }
    }
}
