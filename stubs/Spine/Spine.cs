// Plain stand-in for Spine's runtime: skeleton data with named animations (duration and timed
// events) and an AnimationState that plays them on tracks (set and queue, time scales, Complete
// and Event callbacks). Nothing is posed or drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spine
{
    public class EventData
    {
        public EventData(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }
        public string String { get; set; } = "";
        public override string ToString() => Name;
    }

    public class Event
    {
        public Event(float time, EventData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Time = time;
            String = data.String;
        }

        public EventData Data { get; }
        public float Time { get; }
        public string String { get; set; }
        public override string ToString() => Data.Name;
    }

    public class Animation
    {
        public Animation(string name, float duration, IEnumerable<Event> events = null)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Duration = duration;
            Events = events == null ? new List<Event>() : events.OrderBy(e => e.Time).ToList();
        }

        public string Name { get; }
        public float Duration { get; set; }
        /// <summary>The event timeline, in time order.</summary>
        public List<Event> Events { get; }
        public override string ToString() => Name;
    }

    public class SkeletonData
    {
        public string Name { get; set; }
        public List<Animation> Animations { get; } = new List<Animation>();
        public List<EventData> Events { get; } = new List<EventData>();

        /// <summary>Null when there is no animation of that name.</summary>
        public Animation FindAnimation(string animationName)
        {
            if (animationName == null) throw new ArgumentNullException(nameof(animationName));
            return Animations.FirstOrDefault(a => a.Name == animationName);
        }

        public EventData FindEvent(string eventDataName)
        {
            if (eventDataName == null) throw new ArgumentNullException(nameof(eventDataName));
            return Events.FirstOrDefault(e => e.Name == eventDataName);
        }
    }

    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public SkeletonData Data { get; }
        public float ScaleX { get; set; } = 1;
        /// <summary>Mirrored horizontally: the sign of ScaleX.</summary>
        public bool FlipX
        {
            get => ScaleX < 0;
            set { if (value != FlipX) ScaleX = -ScaleX; }
        }
    }

    public class AnimationStateData
    {
        public AnimationStateData(SkeletonData skeletonData)
        {
            // Holds only the skeleton data. There are no mix durations such as SetMix or
            // DefaultMix, unlike the real AnimationStateData.
            SkeletonData = skeletonData ?? throw new ArgumentNullException(nameof(skeletonData));
        }

        public SkeletonData SkeletonData { get; }
    }

    public class TrackEntry
    {
        internal bool applied;

        public Animation Animation { get; internal set; }
        /// <summary>The entry queued to play after this one.</summary>
        public TrackEntry Next { get; internal set; }
        public bool Loop { get; set; }
        /// <summary>For a queued entry: the previous entry's track time at which this one starts.</summary>
        public float Delay { get; set; }
        public float TrackTime { get; set; }
        public float TrackEnd { get; set; } = float.MaxValue;
        public float TimeScale { get; set; } = 1;

        /// <summary>
        /// Only Complete and Event exist here. The real TrackEntry also raises Start, Interrupt,
        /// End and Dispose, so in this stub nothing reports an entry being replaced, cleared or
        /// finished.
        /// </summary>
        public event AnimationState.TrackEntryDelegate Complete;
        public event AnimationState.TrackEntryEventDelegate Event;

        internal void OnComplete() => Complete?.Invoke(this);
        internal void OnEvent(Spine.Event e) => Event?.Invoke(this, e);
        public override string ToString() => Animation == null ? "<none>" : Animation.Name;
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Spine.Event e);

        static readonly Animation EmptyAnimation = new Animation("<empty>", 0);
        readonly List<TrackEntry> tracks = new List<TrackEntry>();
        readonly List<Action> queue = new List<Action>();
        bool draining;

        public AnimationState(AnimationStateData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public AnimationStateData Data { get; }
        public float TimeScale { get; set; } = 1;

        public event TrackEntryDelegate Complete;
        public event TrackEntryEventDelegate Event;

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetAnimation(trackIndex, Find(animationName), loop);
        }

        /// <summary>Replaces the track's entry now; entries queued after it are dropped.</summary>
        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            // There is no mixing. The new entry takes over at once with no crossfade, and the old
            // animation stops without any further callback.
            if (animation == null) throw new ArgumentNullException(nameof(animation));
            var current = GetCurrent(trackIndex);
            if (current != null)
            {
                current.Next = null;
            }
            var entry = NewEntry(trackIndex, animation, loop);
            SetCurrent(trackIndex, entry);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            return AddAnimation(trackIndex, Find(animationName), loop, delay);
        }

        /// <summary>
        /// Queues after the track's last entry. With delay &lt;= 0 it starts when that entry ends
        /// (the end of its current loop when looping) plus delay; on an empty track it starts now.
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            if (animation == null) throw new ArgumentNullException(nameof(animation));
            var last = GetCurrent(trackIndex);
            while (last != null && last.Next != null) last = last.Next;
            var entry = NewEntry(trackIndex, animation, loop);
            if (last == null)
            {
                SetCurrent(trackIndex, entry);
            }
            else
            {
                last.Next = entry;
                if (delay <= 0)
                {
                    float d = last.Animation.Duration;
                    if (d > 0)
                        delay += last.Loop ? d * (1 + (int)(last.TrackTime / d)) : Math.Max(d, last.TrackTime);
                    else
                        delay = last.TrackTime;
                }
            }
            entry.Delay = delay;
            return entry;
        }

        /// <summary>An empty entry that clears the track once mixDuration has passed.</summary>
        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            // Only TrackEnd is set. Without mixing, mixDuration just delays when the track
            // empties, whereas the real runtime also fades the previous animation out over that
            // time.
            var entry = SetAnimation(trackIndex, EmptyAnimation, false);
            entry.TrackEnd = mixDuration;
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            var current = GetCurrent(trackIndex);
            if (current == null) return;
            current.Next = null;
            tracks[trackIndex] = null;
        }

        /// <summary>Advances every track by delta x TimeScale x the entry's TimeScale.</summary>
        public void Update(float delta)
        {
            // Complete and Event callbacks are raised from Update here, since this AnimationState
            // has no Apply. The real runtime queues them while applying the state to a skeleton,
            // so there they fire during Apply instead.
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                var e = tracks[i];
                if (e == null) continue;
                float d = delta * e.TimeScale;
                if (e.Delay > 0)
                {
                    e.Delay -= d;
                    if (e.Delay > 0) continue;
                    d = -e.Delay;
                    e.Delay = 0;
                }
                if (e.Next == null && e.applied && e.TrackTime >= e.TrackEnd)
                {
                    tracks[i] = null;
                    continue;
                }
                float target = e.TrackTime + d;
                while (e.Next != null && target >= e.Next.Delay)
                {
                    var n = e.Next;
                    float start = Math.Max(e.TrackTime, n.Delay);
                    Advance(e, start, true);
                    float over = e.TimeScale == 0 ? 0 : (target - start) / e.TimeScale;
                    n.Delay = 0;
                    tracks[i] = n;
                    e = n;
                    target = over * n.TimeScale;
                }
                Advance(e, target, false);
            }
            Drain();
        }

        // Moves the entry's time on, queueing the events crossed and a Complete at each end of
        // the animation (every loop when looping).
        void Advance(TrackEntry e, float to, bool ending)
        {
            float from = e.TrackTime, d = e.Animation.Duration;
            bool first = !e.applied;
            e.applied = true;
            e.TrackTime = to;
            if (d <= 0)
            {
                if (first || e.Loop) QueueComplete(e);
                return;
            }
            if (!e.Loop)
            {
                QueueEvents(e, from, Math.Min(to, d), first);
                if (from < d && to >= d) QueueComplete(e);
                return;
            }
            long k0 = (long)Math.Floor(from / d), k1 = (long)Math.Floor(to / d);
            k0 = Math.Max(k0, k1 - 1000);
            for (long k = k0; k <= k1; k++)
            {
                if (k > k0) QueueComplete(e);
                float lo = k == k0 ? from - k * d : 0, hi = k == k1 ? to - k * d : d;
                // An entry that gives way exactly at a loop's end does not start another loop.
                if (ending && k == k1 && k > k0 && hi <= 0) break;
                QueueEvents(e, lo, hi, first || k > k0);
            }
        }

        void QueueEvents(TrackEntry e, float lo, float hi, bool fromInclusive)
        {
            foreach (var ev in e.Animation.Events)
            {
                if ((fromInclusive ? ev.Time >= lo : ev.Time > lo) && ev.Time <= hi)
                {
                    queue.Add(() =>
                    {
                        e.OnEvent(ev);
                        Event?.Invoke(e, ev);
                    });
                }
            }
        }

        void QueueComplete(TrackEntry e) => queue.Add(() => { e.OnComplete(); Complete?.Invoke(e); });

        // Callbacks run after the state has changed; ones raised by a callback join the same pass.
        void Drain()
        {
            if (draining) return;
            draining = true;
            try
            {
                for (int i = 0; i < queue.Count; i++) queue[i]();
            }
            finally
            {
                queue.Clear();
                draining = false;
            }
        }

        Animation Find(string animationName)
        {
            if (animationName == null) throw new ArgumentNullException(nameof(animationName));
            return Data.SkeletonData.FindAnimation(animationName)
                ?? throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
        }

        TrackEntry NewEntry(int trackIndex, Animation animation, bool loop)
        {
            if (trackIndex < 0) throw new ArgumentOutOfRangeException(nameof(trackIndex));
            return new TrackEntry { Animation = animation, Loop = loop };
        }

        void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (tracks.Count <= trackIndex) tracks.Add(null);
            tracks[trackIndex] = entry;
        }
    }
}
