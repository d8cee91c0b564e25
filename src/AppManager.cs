/*
 * Boots the app's services in a fixed order on one object that is kept across scene loads, and
 * exposes the results through the static Instance. Initialize creates that object from a resource
 * prefab on the first call and queues callers until the Boot coroutine finishes. Boot awaits each
 * asynchronous step and, on a failure, logs it and moves on. A string-keyed parameter table
 * carries values between scenes, and Fade and the load spinner give every scene a shared screen
 * cover.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UniRx;
using DG.Tweening;
using Brinonor.OilHunt2.Ads;
using Brinonor.OilHunt2.Ads.AdMob;
using Brinonor.OilHunt2.Notifications;
using Brinonor.OilHunt2.SocialGame;
using Brinonor.OilHunt2.Store;
using Brinonor.OilHunt2.Tutorial;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// Lives across scenes: boots the save, player data, quests, store, ads, social login and
    /// notifications once, and carries values from one scene to the next.
    /// </summary>
    public class AppManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, and cleared in OnDestroy only if it still points at this object.
        /// </summary>
        public static AppManager Instance { get; protected set; }

        [SerializeField]
        protected UIModal modal;
        [SerializeField]
        protected UIDummyAd dummyAds;
        [SerializeField]
        protected bool useDummyAds;
        [SerializeField]
        protected NotificationSystem notifier;
        [SerializeField]
        protected CanvasGroup fader;
        [SerializeField]
        protected float fadeTime = 0.5f;
        [SerializeField]
        protected GameObject loadSpinner;

        public SaveManager SaveManager { get; protected set; }
        public PlayerData PlayerData { get; protected set; }
        public QuestManager Quests { get; protected set; }
        public StoreManager Store { get; protected set; }
        public AdManager Ads { get; protected set; }
        public SocialManager Social { get; protected set; }
        public NotificationSystem Notifier { get { return notifier; } }
        public UIModal Modal { get { return modal; } }
        public UIDummyAd DummyAds { get { return dummyAds; } }
        public bool InTutorial { get; set; }

        /// <summary>
        /// Set by a lost game whose loss completed the oil flood count: the next level played is
        /// flooded.
        /// </summary>
        public bool OilFloodPending { get; set; }

        /// <summary>
        /// Values passed between scenes; they survive scene loads because this object does, until
        /// ResetParameters clears them.
        /// </summary>
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private bool isReady;
        /// <summary>
        /// Callbacks from Initialize calls made before the boot finished, combined into one
        /// delegate.
        /// </summary>
        private Action onReady;
        private Tween fadeTween;

        /// <summary>
        /// The first call creates the AppManager from its prefab and boots it; onReady runs once the
        /// boot is done, at once on later calls.
        /// </summary>
        public static void Initialize(Action onReady)
        {
            if (Instance == null)
            {
                // Instantiate runs the new object's Awake, which sets Instance, so the lines below
                // can read it.
                Instantiate(Resources.Load<AppManager>("AppManager"));
            }

            if (Instance.isReady)
            {
                onReady();
            }
            else
            {
                // Queued callbacks run in the order they were added, once, at the end of Boot.
                Instance.onReady += onReady;
            }
        }

        void Awake()
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // TakeUntilDestroy stops the boot coroutine if this object is destroyed partway
            // through.
            Observable.FromCoroutine(Boot).TakeUntilDestroy(this).Subscribe();
        }

        IEnumerator Boot()
        {
            SaveManager = new SaveManager();
            // Each step waits for the one before: PlayerData below is loaded from this save, and
            // the ad tier further down depends on the store.
            yield return Await(SaveManager.Initialize());

            PlayerData = new PlayerData();
            PlayerData.Values = SaveManager.LoadData();

            Quests = new QuestManager();
            Quests.Setup(this);

            Store = new StoreManager();
            yield return Await(Store.Initialize());
            Store.Setup(this);

            Ads = new AdManager(useDummyAds ? (IAdProvider)new DummyAds() : new AdMobProvider());
            yield return Await(Ads.Initialize());
            // A purchase found by the store turns off the ads that check the tier; ads shown with
            // checkTier false are still allowed.
            if (Store.HasPurchased)
            {
                Ads.AdTierSet(AdTier.NoAds);
            }

            Social = new SocialManager();
            Social.Setup(this);

            notifier.Setup(this);

            SetParameter("FromBoot", true);
            isReady = true;
            if (onReady != null)
            {
                // The delegate is cleared before it runs, so each queued callback is called once;
                // a callback that calls Initialize again runs at once, since isReady is already
                // true.
                var callbacks = onReady;
                onReady = null;
                callbacks();
            }
        }

        /// <summary>
        /// Waits for an observable to complete or fail and ignores its values; an error is logged
        /// and counted as done, so Boot carries on.
        /// </summary>
        static IEnumerator Await<T>(IObservable<T> task)
        {
            bool done = false;
            task.Subscribe(_ => { }, e =>
            {
                Debug.LogException(e);
                done = true;
            }, () => done = true);
            while (!done)
            {
                yield return null;
            }
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Fades the screen cover to alpha; time -1 takes the usual fade time and 0 is immediate.
        /// </summary>
        public void Fade(float alpha, float time, Action onDone = null)
        {
            // Killing the old tween means its OnComplete, and so its onDone, never runs; only the
            // newest fade reports back.
            if (fadeTween != null)
            {
                fadeTween.Kill();
            }
            if (time < 0f)
            {
                time = fadeTime;
            }

            // Input is blocked as soon as any cover is asked for, and freed at the start of a fade
            // to 0, not at its end.
            fader.blocksRaycasts = alpha > 0f;
            if (time <= 0f)
            {
                fader.alpha = alpha;
                fadeTween = null;
                if (onDone != null)
                {
                    onDone();
                }
                return;
            }

            // Tweens from the current alpha, so Fade(0, -1) after a full cover goes from 1 to 0
            // over fadeTime, 0.5 seconds by default.
            fadeTween = DOTween.To(() => fader.alpha, a => fader.alpha = a, alpha, time)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    fadeTween = null;
                    if (onDone != null)
                    {
                        onDone();
                    }
                });
        }

        public void ShowLoadSpinner(bool show)
        {
            loadSpinner.SetActive(show);
        }

        public T GetParameter<T>(string key, T defaultValue)
        {
            object value;
            // A missing key or a value of another type gives the default: a stored int asked for
            // as a float fails the is check.
            if (parameters.TryGetValue(key, out value) && value is T)
            {
                return (T)value;
            }
            return defaultValue;
        }

        public void SetParameter(string key, object value)
        {
            parameters[key] = value;
        }

        public void ResetParameters()
        {
            parameters.Clear();
        }

        /// <summary>
        /// False while the tutorial runs or when the settings skip it.
        /// </summary>
        public bool StartTutorial()
        {
            var settings = TutorialSettings.Instance;
            if (settings == null || settings.skipTutorial || InTutorial)
            {
                return false;
            }

            InTutorial = true;
            return true;
        }

        /// <summary>
        /// Clears the progress (tokens and settings stay) and starts the menu again.
        /// </summary>
        public void ResetApp()
        {
            // Order matters: the stored data is cleared, the in-memory values are reset, then they
            // are written back before the menu loads.
            SaveManager.ResetData();
            PlayerData.ResetPlayerValues();
            DataSave();
            SceneManager.LoadScene("StartMenu");
        }

        public void DataSave()
        {
            SaveManager.SaveData(PlayerData.Values);
        }
    }
}
