// Plain stand-in for Master Audio (DarkTonic.MasterAudio): sound groups, PlaySound (null where no
// such group is registered), playlists with songs, volumes and fades over frames. No sound is made.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        /// <summary>
        /// pitch is ignored in this stub, while Master Audio plays the chosen variation at that
        /// pitch.
        /// </summary>
        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null)
        {
            if (string.IsNullOrEmpty(sType) || !AudioHost.groups.Contains(sType))
            {
                return null;
            }
            AudioHost.played.Add(sType);
            return new PlaySoundResult { ActingVariation = new SoundGroupVariation(volumePercentage) };
        }

        /// <summary>
        /// Empty in this stub, unlike Master Audio, which stops every playing variation of the
        /// group. Nothing is playing here, and the group's entries stay in AudioHost.Played.
        /// </summary>
        public static void StopAllOfSound(string sType)
        {
        }
    }

    public class PlaySoundResult
    {
        public SoundGroupVariation ActingVariation { get; internal set; }
    }

    public class SoundGroupVariation
    {
        internal float volume;

        internal SoundGroupVariation(float volume)
        {
            this.volume = volume;
        }

        /// <summary>
        /// Empty in this stub, while Master Audio moves the playing clip to that time.
        /// </summary>
        public void JumpToTime(float timeToJumpTo)
        {
        }

        public void AdjustVolume(float volumePercentage)
        {
            AudioHost.StopFade(this);
            volume = volumePercentage;
        }

        public void FadeToVolume(float newVolume, float fadeTime)
        {
            AudioHost.Fade(this, () => volume, v => volume = v, newVolume, fadeTime);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SoundGroupAttribute : PropertyAttribute
    {
    }

    public class DynamicSoundGroupCreator : MonoBehaviour
    {
        public List<string> groupNames = new List<string>();

        public void CreateItems()
        {
            foreach (string name in groupNames)
            {
                AudioHost.groups.Add(name);
            }
        }
    }

    public class PlaylistController : MonoBehaviour
    {
        [Serializable]
        public class Playlist
        {
            public string playlistName;
            public List<string> songs = new List<string>();
        }

        public List<Playlist> playlists = new List<Playlist>();
        public string startPlaylistName;
        public bool startPlaylistOnAwake;
        [SerializeField]
        float playlistVolume = 1f;

        internal Playlist current;
        internal int songIndex = -1;

        public bool ControllerIsReady { get; private set; }

        public float PlaylistVolume
        {
            get { return playlistVolume; }
            set
            {
                AudioHost.StopFade(this);
                playlistVolume = value;
            }
        }

        void Start()
        {
            ControllerIsReady = true;
            if (startPlaylistOnAwake && !string.IsNullOrEmpty(startPlaylistName) && current == null)
            {
                StartPlaylist(startPlaylistName);
            }
        }

        /// <summary>
        /// Only selects the playlist and its first song and plays no clip, whereas Master Audio
        /// starts playback of the playlist.
        /// </summary>
        public void StartPlaylist(string playlistName)
        {
            Playlist list = playlists.Find(p => p.playlistName == playlistName);
            if (list == null)
            {
                Debug.LogWarning("PlaylistController: no playlist " + playlistName);
                return;
            }
            current = list;
            songIndex = list.songs.Count > 0 ? 0 : -1;
        }

        public void RestartPlaylist()
        {
            if (current != null)
            {
                StartPlaylist(current.playlistName);
            }
        }

        public void PlayNextSong()
        {
            if (current != null && current.songs.Count > 0)
            {
                songIndex = (songIndex + 1) % current.songs.Count;
            }
        }

        public void FadeToVolume(float targetVolume, float fadeTime)
        {
            AudioHost.Fade(this, () => playlistVolume, v => playlistVolume = v, targetVolume, fadeTime);
        }
    }

    // Host/test side of the Master Audio stand-in (not part of the real library): registered
    // groups, every sound played, playlists' state, and the per-frame volume fades.
    public static class AudioHost
    {
        internal static readonly HashSet<string> groups = new HashSet<string>();
        internal static readonly List<string> played = new List<string>();
        static readonly List<FadeJob> fades = new List<FadeJob>();

        class FadeJob
        {
            public object owner;
            public Action<float> set;
            public float from, to, duration, elapsed;
        }

        static AudioHost()
        {
            EngineHost.UpdateHook += Tick;
            EngineHost.ResetHook += () =>
            {
                groups.Clear();
                played.Clear();
                fades.Clear();
            };
        }

        // Every sound group name passed to a successful PlaySound, in order.
        public static IReadOnlyList<string> Played => played;

        public static string CurrentSong(PlaylistController controller)
        {
            var list = controller.current;
            return list == null || controller.songIndex < 0 ? null : list.songs[controller.songIndex];
        }

        internal static void Fade(object owner, Func<float> get, Action<float> set, float to, float duration)
        {
            StopFade(owner);
            if (duration <= 0f)
            {
                set(to);
                return;
            }
            fades.Add(new FadeJob { owner = owner, set = set, from = get(), to = to, duration = duration });
        }

        internal static void StopFade(object owner)
        {
            fades.RemoveAll(f => f.owner == owner);
        }

        static void Tick()
        {
            foreach (var f in fades.ToArray())
            {
                if (f.owner is UnityEngine.Object o && o == null)
                {
                    fades.Remove(f);
                    continue;
                }
                f.elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(f.elapsed / f.duration);
                f.set(f.from + (f.to - f.from) * t);
                if (t >= 1f)
                {
                    fades.Remove(f);
                }
            }
        }
    }
}
