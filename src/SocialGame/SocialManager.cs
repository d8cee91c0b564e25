using UnityEngine;
using System.Collections;
using UniRx;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using System;
using System.Collections.Generic;


namespace Brinonor.OilHunt2.SocialGame
{
    public class SocialManager
    {
        public bool IsAuthenticated { get; protected set; }
        private SocialSettings settings;
        private IAchievement[] achievementData;

        private Dictionary<string, string> questAchievementLookup;

        private bool loginAttempted;

        public SocialManager()
        {
            loginAttempted = false;
            IsAuthenticated = false;
        }

        public IObservable<bool> Initialize()
        {
            return Observable.FromCoroutine<bool>(SocialLogin);
        }

        private IEnumerator SocialLogin(IObserver<bool> observer)
        {
#if UNITY_IOS
            Debug.LogWarning("Tried to login on iOS! this is not currently supported");
            observer.OnNext(false);
            observer.OnCompleted();
            yield break;
#endif
            Debug.Log("Trying to log into social game system");

            if (Application.isEditor || IsAuthenticated)
            {
                if (Application.isEditor)
                {
                    IsAuthenticated = false;
                }
                observer.OnNext(IsAuthenticated);
                observer.OnCompleted();
                yield break;
            }

            questAchievementLookup = AchievementSettings.Instance.GetQuestAchievementTable();

            loginAttempted = false;
            IsAuthenticated = false;

            GooglePlayGames.PlayGamesPlatform.Activate();


            yield return null; // Wait till activation
            while (GooglePlayGames.PlayGamesPlatform.Instance == null)
            {
                Debug.LogFormat("Waiting for GPG activation, {0}", Time.time);
            }
            yield return null; // Another yield to be safe

            Debug.LogFormat("Authenticating: {0}", Time.time);
            Social.localUser.Authenticate((bool success) =>
            {
                Debug.LogFormat("Social auth success: {0}, time: {1}", success, Time.time);
                loginAttempted = true;
                IsAuthenticated = success;
            });
            settings = SocialSettings.Instance;
            float timeout = settings.timeout;
            while (!loginAttempted)
            {
                yield return null;

                timeout -= Time.deltaTime;
                if (timeout <= 0f)
                {
                    Debug.LogFormat("Social auth timed out at {0}", Time.time);
                    observer.OnNext(false);
                    observer.OnCompleted();
                    yield break;
                }
            }

            Debug.LogFormat("Login attempt at {0}, isAuth: {1}", Time.time, IsAuthenticated);

            if (IsAuthenticated)
            {
                Social.LoadAchievements(ProcessAchievements);
            }

            observer.OnNext(IsAuthenticated);
            observer.OnCompleted();
        }

        private void ProcessAchievements(IAchievement[] achievements)
        {
            Debug.LogFormat("Recieved {0} achievements", achievements.Length);

            achievementData = achievements;

            VerifyAchievements();
        }

        public void VerifyAchievements()
        {
            QuestManager qm = AppManager.Instance.Quests;
            foreach (string questId in qm.QuestIds)
            {
                if (!qm.IsQuestWon(questId))
                {
                    continue;
                }
                string achievementId;
                if (!questAchievementLookup.TryGetValue(questId, out achievementId))
                {
                    continue;
                }
                int entry = System.Array.FindIndex(achievementData, achievement => achievement.id.Equals(achievementId));
                if (entry == -1)
                {
                    continue;
                }
                if (!achievementData[entry].completed)
                {
                    ReportComplete(achievementId);
                }
            }
        }

        public void ReportQuestComplete(string questId)
        {
            string achievementId;
            if (!questAchievementLookup.TryGetValue(questId, out achievementId))
            {
                Debug.LogErrorFormat("Could not report quest {0} complete, achievementId not found", questId);
                return;
            }
            ReportComplete(achievementId);
        }

        public void ReportComplete(string achievementId, bool success = false, int tryCount = 0)
        {
            if (!IsAuthenticated)
            {
                Debug.LogWarning("Cannot report achievement, not authenticated");
                return;
            }

            if (tryCount > settings.reportRetryLimit)
            {
                return; // Quit trying
            }

            if (success)
            {
                Debug.LogFormat("Report achievement succcess: {0}", achievementId);
                Social.LoadAchievements(achievements =>
                {
                    achievementData = achievements;
                });
                return;
            }

            Debug.LogFormat("Report achievement. Try: {0}, Id: {1}", tryCount, achievementId);
            Social.ReportProgress(achievementId, 100.0f, result =>
            {
                ReportComplete(achievementId, result, tryCount + 1);
            });
        }

        public void Setup(AppManager app)
        {

        }
    }
}
