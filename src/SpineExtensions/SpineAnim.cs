using System;
using Spine;
using Spine.Unity;

namespace SpineExtensions
{
    /// <summary>
    /// Animation picked by name in the inspector; FillData resolves it against the skeleton data.
    /// </summary>
    [Serializable]
    public class SpineAnim
    {
        [SpineAnimation]
        public string animName;

        [NonSerialized]
        public Animation spineAnim;

        public void FillData(SkeletonData data)
        {
            spineAnim = data.FindAnimation(animName);
        }

        private Animation Resolve(SkeletonAnimation skeleton)
        {
            if (spineAnim == null)
            {
                FillData(skeleton.Skeleton.Data);
            }
            return spineAnim;
        }

        public TrackEntry SetAnim(int track, SkeletonAnimation skeleton, bool loop)
        {
            return skeleton.AnimationState.SetAnimation(track, Resolve(skeleton), loop);
        }

        public TrackEntry AddAnim(int track, SkeletonAnimation skeleton, bool loop, float delay = 0f)
        {
            return skeleton.AnimationState.AddAnimation(track, Resolve(skeleton), loop, delay);
        }
    }
}

/// <summary>
/// Global, so every script that holds SpineAnim arrays can play them.
/// </summary>
public static class SpineAnimExtensions
{
    /// <summary>
    /// Plays the animations one after another on the track; only the last one loops.
    /// </summary>
    public static void PlaySequence(this SpineExtensions.SpineAnim[] sequence, int track, SkeletonAnimation skeleton)
    {
        for (int i = 0; i < sequence.Length; i++)
        {
            bool loop = i == sequence.Length - 1;
            if (i == 0)
            {
                sequence[i].SetAnim(track, skeleton, loop);
            }
            else
            {
                sequence[i].AddAnim(track, skeleton, loop);
            }
        }
    }
}
