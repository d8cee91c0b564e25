/*
 * Plays a randomly chosen sequence of Spine animations on this object's SkeletonAnimation and
 * plays MasterAudio sound groups named by the skeleton's "sounds" events. Start queues the chosen
 * clips on track 0 and subscribes to Event, and OnDestroy unsubscribes.
 */
using DarkTonic.MasterAudio;
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityToolbag;


namespace Brinonor.OilHunt2
{
    public class AnimatedCharacter : MonoBehaviour
    {
        public const string EVT_SOUNDS = "sounds";

        [System.Serializable]
        public struct AnimList
        {
            [SoundGroupAttribute]
            public string sound;

            [SpineAnimation()]
            public List<string> anims;
        }


        [Reorderable]
        [SerializeField]
        protected List<AnimList> animations;

        private SkeletonAnimation skeleton;

        private void Start()
        {
            skeleton = GetComponent<SkeletonAnimation>();
            int animIndex = Random.Range(0, animations.Count);
            PlayAnimation(animations[animIndex]);

            skeleton.AnimationState.Event += HandleAnimEvent;
        }

        private void OnDestroy()
        {
            // Start may not have run, or may have found no SkeletonAnimation, so both are checked
            // before unsubscribing.
            if (skeleton != null && skeleton.AnimationState != null)
            {
                skeleton.AnimationState.Event -= HandleAnimEvent;
            }
        }

        private void HandleAnimEvent(TrackEntry trackEntry, Spine.Event animEvent)
        {
            if (!animEvent.Data.Name.Equals(EVT_SOUNDS))
            {
                return;
            }
            MasterAudio.PlaySound(animEvent.String);
        }

        /// <summary>
        /// The first clip replaces track 0 and later clips queue after it, so only the final clip
        /// loops: for [A, B, C], A and B play once and C repeats, and a single clip loops.
        /// </summary>
        private void PlayAnimation(AnimList animList)
        {
            int i = 0;
            int last = animList.anims.Count - 1;
            foreach (string animString in animList.anims)
            {
                bool loop = (i == last);
                if (i == 0)
                {
                    skeleton.state.SetAnimation(0, animString, loop);
                }
                else
                {
                    skeleton.state.AddAnimation(0, animString, loop, 0f);
                }
                i++;
            }
        }
    }
}
