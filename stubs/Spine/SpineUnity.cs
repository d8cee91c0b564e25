// Plain stand-in for Spine's runtime in Unity: a skeleton data asset that lists animations (name,
// duration, timed events) and a SkeletonAnimation component whose AnimationState advances with
// the engine's frames. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    /// <summary>Marks a string field as naming an animation of the skeleton (inspector only).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAnimationAttribute : PropertyAttribute
    {
    }

    public class SkeletonDataAsset : ScriptableObject
    {
        [Serializable]
        public class EventEntry
        {
            public float time;
            public string name;
            public string stringValue = "";
        }

        [Serializable]
        public class AnimationEntry
        {
            public string name;
            public float duration;
            public List<EventEntry> events = new List<EventEntry>();
        }

        /// <summary>The skeleton's animations; the host (or a JSON asset) fills this list.</summary>
        public List<AnimationEntry> animations = new List<AnimationEntry>();

        [NonSerialized] SkeletonData skeletonData;

        /// <summary>Built once from the list and cached, so every skeleton shares its animations.</summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData != null) return skeletonData;
            var data = new SkeletonData { Name = name };
            foreach (var a in animations)
            {
                var events = new List<Event>();
                foreach (var ev in a.events ?? new List<EventEntry>())
                {
                    var eventData = data.FindEvent(ev.name);
                    if (eventData == null)
                    {
                        eventData = new EventData(ev.name);
                        data.Events.Add(eventData);
                    }
                    events.Add(new Event(ev.time, eventData) { String = ev.stringValue ?? "" });
                }
                data.Animations.Add(new Animation(a.name, a.duration, events));
            }
            return skeletonData = data;
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public float timeScale = 1;

        [NonSerialized] public bool valid;
        [NonSerialized] public Skeleton skeleton;
        [NonSerialized] public Spine.AnimationState state;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        public Spine.AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        void Awake()
        {
            Initialize(false);
        }

        /// <summary>
        /// Builds the skeleton and a fresh AnimationState from the data asset; with overwrite the
        /// old ones (and their listeners) are dropped. Without a data asset nothing is built.
        /// </summary>
        public void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            valid = false;
            skeleton = null;
            state = null;
            if (skeletonDataAsset == null) return;
            var data = skeletonDataAsset.GetSkeletonData(false);
            if (data == null) return;
            skeleton = new Skeleton(data);
            state = new Spine.AnimationState(new AnimationStateData(data));
            valid = true;
        }

        void Update()
        {
            if (valid) state.Update(Time.deltaTime * timeScale);
        }
    }
}
