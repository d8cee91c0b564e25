// Plain stand-in for the sign-in service: Unity's Social API (UnityEngine.Social,
// UnityEngine.SocialPlatforms) and Google Play Games (GooglePlayGames). Authentication answers on
// a later frame (success unless SocialHost says fail); achievements are kept in memory: the host
// registers known ids, ReportProgress records progress (>= 100 completes it) and answers on a
// later frame, LoadAchievements returns every known achievement, ShowAchievementsUI prints.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IAchievement
    {
        string id { get; set; }
        bool completed { get; }
    }

    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void LoadAchievements(Action<IAchievement[]> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
    }
}

namespace UnityEngine
{
    // Unity's default platform is not modelled: Active is null until a platform is activated.
    public static class Social
    {
        public static ISocialPlatform Active { get; set; }

        public static ILocalUser localUser => Active.localUser;

        public static void LoadAchievements(Action<IAchievement[]> callback) => Active.LoadAchievements(callback);

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }
    }
}

namespace GooglePlayGames
{
    using UnityEngine;

    public class PlayGamesAchievement : IAchievement
    {
        public string id { get; set; }
        public double percentCompleted { get; set; }
        public bool completed => percentCompleted >= 100.0;
    }

    public class PlayGamesLocalUser : ILocalUser
    {
        public bool authenticated { get; internal set; }

        /// <summary>
        /// No sign-in flow runs. The result comes only from SocialHost.AuthenticationFails and
        /// arrives on a later frame. The real Google Play Games call signs in through the device's
        /// Play Games service.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            bool success = !SocialHost.AuthenticationFails;
            ServiceQueue.Later(() =>
            {
                authenticated = success;
                callback?.Invoke(success);
            });
        }
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform instance;
        readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

        static PlayGamesPlatform()
        {
            EngineHost.ResetHook += () =>
            {
                instance = null;
                Social.Active = null;
            };
        }

        public static PlayGamesPlatform Instance => instance ?? (instance = new PlayGamesPlatform());

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser => user;

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            var list = new List<IAchievement>();
            if (user.authenticated)
            {
                foreach (var known in SocialHost.achievements.Values)
                {
                    list.Add(new PlayGamesAchievement
                    {
                        id = known.id,
                        percentCompleted = known.percentCompleted
                    });
                }
            }
            ServiceQueue.Later(() => callback?.Invoke(list.ToArray()));
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            PlayGamesAchievement entry = null;
            bool ok = user.authenticated && !SocialHost.ReportsFail && achievementID != null
                && SocialHost.achievements.TryGetValue(achievementID, out entry);
            if (ok)
            {
                entry.percentCompleted = Math.Max(entry.percentCompleted, Math.Min(progress, 100.0));
            }
            ServiceQueue.Later(() => callback?.Invoke(ok));
        }

        /// <summary>
        /// Unlike the real platform, no native achievements screen opens. The call only counts it
        /// in SocialHost and prints the recorded progress to the console.
        /// </summary>
        public void ShowAchievementsUI()
        {
            SocialHost.achievementsUIShown++;
            System.Console.WriteLine("Achievements UI: " + SocialHost.Describe());
        }
    }

    // Host/test side of the sign-in stand-in (not part of the real libraries): known achievements
    // and their progress, switches to make sign-in or reports fail.
    public static class SocialHost
    {
        internal static readonly Dictionary<string, PlayGamesAchievement> achievements = new Dictionary<string, PlayGamesAchievement>();
        internal static int achievementsUIShown;

        static SocialHost()
        {
            EngineHost.ResetHook += () =>
            {
                achievements.Clear();
                achievementsUIShown = 0;
                AuthenticationFails = false;
                ReportsFail = false;
            };
        }

        public static bool AuthenticationFails { get; set; }

        public static bool ReportsFail { get; set; }

        public static int AchievementsUIShown => achievementsUIShown;

        public static void AddAchievements(params string[] ids)
        {
            foreach (string id in ids)
            {
                if (!achievements.ContainsKey(id))
                {
                    achievements[id] = new PlayGamesAchievement { id = id };
                }
            }
        }

        public static bool IsCompleted(string id) => achievements.TryGetValue(id, out var a) && a.completed;

        internal static string Describe()
        {
            var parts = new List<string>();
            foreach (var a in achievements.Values)
            {
                parts.Add(a.id + " " + a.percentCompleted + "%");
            }
            return parts.Count == 0 ? "(none)" : string.Join(", ", parts);
        }
    }
}
