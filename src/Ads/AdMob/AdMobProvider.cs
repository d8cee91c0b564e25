/*
 * Connects the Google Mobile Ads SDK to the game's IAdProvider interface, exposing loading and
 * showing as UniRx observables that run on coroutines. A per-type status table is the shared
 * state. SDK callbacks write to it on load, failure, open and close, and the load and show
 * coroutines poll it each frame to decide what to emit. Boot and interstitial ads each get a fresh
 * InterstitialAd on every load, while Continue uses the rewarded video singleton, whose events are
 * wired once at initialization. Initialize must finish before LoadAd or ShowAd, because those read
 * the settings and ad unit IDs it stores.
 */
namespace Brinonor.OilHunt2.Ads.AdMob
{
    using GoogleMobileAds.Api;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UniRx;
    using UnityEngine;

    public class AdMobProvider : IAdProvider
    {
        InterstitialAd adBoot;
        InterstitialAd adInterstitial;
        AdMobSettings settings;
        AdMobSettings.AdIds adUnitIds;
        /// <summary>
        /// Set only by the rewarded callback. ShowAdTask clears it before a Continue show and reads
        /// it after the close.
        /// </summary>
        bool didReward;

        /// <summary>
        /// Holds the current state of each ad type. SDK callbacks write it and the coroutines poll
        /// it. Lookups elsewhere assume the key exists.
        /// </summary>
        readonly Dictionary<AdType, AdStatus> adsStatus;

        public AdMobProvider()
        {
            // Only these three types are seeded, all starting as NotReady.
            adsStatus = new Dictionary<AdType, AdStatus>
            {
                { AdType.BootAd, Ads.AdStatus.NotReady },
                { AdType.Interstitial, Ads.AdStatus.NotReady },
                { AdType.Continue, Ads.AdStatus.NotReady }
            };
        }

        public IObservable<Unit> Initialize()
        {
            return Observable.FromCoroutine(InitProvider);
        }

        /// <summary>
        /// Nothing yields before the final yield break, so the status goes from Initializing to
        /// Ready within the first step. A missing settings asset leaves the provider Failed with no
        /// events wired.
        /// </summary>
        IEnumerator InitProvider()
        {
            Debug.Log("Init admob provider");

            settings = AdMobSettings.Instance;
            if (settings == null)
            {
                Debug.Log("Could not load ad mob settings");
                Status = ProviderStatus.Failed;
                yield break;
            }

            Status = ProviderStatus.Initializing;

            adUnitIds = settings.AdId;

            Debug.LogFormat("Boot: {0}\nInterstitial: {1}\nRewarded: {2}",
                adUnitIds.bootAd, adUnitIds.interstitialAd, adUnitIds.rewardedAd);

            SetupAdEvents();

            Debug.Log("AdMob init complete");

            Status = ProviderStatus.Ready;
            yield break;
        }

        void SetupAdEvents()
        {
            // The rewarded singleton's handlers are attached here once rather than per load.
            // OnAdStarted is also treated as opening.
            var rewardAds = RewardBasedVideoAd.Instance;

            rewardAds.OnAdLoaded += (sender, args) => HandleAdLoaded(AdType.Continue);
            rewardAds.OnAdFailedToLoad += (sender, args) => HandleAdFailedLoad(AdType.Continue, args.Message);
            rewardAds.OnAdOpening += (sender, args) => HandleAdOpened(AdType.Continue);
            rewardAds.OnAdStarted += (sender, args) => HandleAdOpened(AdType.Continue);
            rewardAds.OnAdClosed += (sender, args) => HandleAdClosed(AdType.Continue);
            // A reward only sets the flag and does not touch the status, so closing still drives
            // the show flow.
            rewardAds.OnAdRewarded += (sender, reward) => didReward = true;
        }

        /// <summary>
        /// Both handler sets are removed because removing a delegate that was never added is a
        /// no-op in C#, so one block serves either ad. Unhooking and destroying the old instance
        /// keeps its late events from changing the status of its replacement.
        /// </summary>
        InterstitialAd SetupInterstitial(AdType type)
        {
            var isBootAd = type == AdType.BootAd;
            var ad = isBootAd ? adBoot : adInterstitial;

            if (ad != null)
            {
                ad.OnAdLoaded -= HandleLoadedBoot;
                ad.OnAdFailedToLoad -= HandleLoadFailBoot;
                ad.OnAdOpening -= HandleOpenedBoot;
                ad.OnAdClosed -= HandleClosedBoot;

                ad.OnAdLoaded -= HandleLoadedInterst;
                ad.OnAdFailedToLoad -= HandleLoadFailInterst;
                ad.OnAdOpening -= HandleOpenedInterst;
                ad.OnAdClosed -= HandleClosedInterst;
                ad.Destroy();
            }

            // Reads the IDs captured in InitProvider, so this needs Initialize to have completed.
            var adUnitId = isBootAd ? adUnitIds.bootAd : adUnitIds.interstitialAd;

            Debug.LogFormat("Building interstitial ad for unit: {0}", adUnitId);

            ad = new InterstitialAd(adUnitId);

            if (isBootAd)
            {
                ad.OnAdLoaded += HandleLoadedBoot;
                ad.OnAdFailedToLoad += HandleLoadFailBoot;
                ad.OnAdOpening += HandleOpenedBoot;
                ad.OnAdClosed += HandleClosedBoot;

                adBoot = ad;
            }
            else
            {
                ad.OnAdLoaded += HandleLoadedInterst;
                ad.OnAdFailedToLoad += HandleLoadFailInterst;
                ad.OnAdOpening += HandleOpenedInterst;
                ad.OnAdClosed += HandleClosedInterst;

                adInterstitial = ad;
            }

            return ad;
        }

        #region Boot Ad

        void HandleLoadedBoot(object sender, EventArgs e)
        {
            HandleAdLoaded(AdType.BootAd);
        }

        void HandleLoadFailBoot(object sender, AdFailedToLoadEventArgs e)
        {
            HandleAdFailedLoad(AdType.BootAd, e.Message);
        }

        void HandleOpenedBoot(object sender, EventArgs e)
        {
            HandleAdOpened(AdType.BootAd);
        }

        void HandleClosedBoot(object sender, EventArgs e)
        {
            HandleAdClosed(AdType.BootAd);
        }

        #endregion

        #region Interstitial

        void HandleLoadedInterst(object sender, EventArgs e)
        {
            HandleAdLoaded(AdType.Interstitial);
        }

        void HandleLoadFailInterst(object sender, AdFailedToLoadEventArgs e)
        {
            HandleAdFailedLoad(AdType.Interstitial, e.Message);
        }

        void HandleOpenedInterst(object sender, EventArgs e)
        {
            HandleAdOpened(AdType.Interstitial);
        }

        void HandleClosedInterst(object sender, EventArgs e)
        {
            HandleAdClosed(AdType.Interstitial);
        }

        #endregion

        /// <summary>
        /// Load events are ignored while Showing or Closed. Otherwise a late load notice could
        /// replace Closed with Ready, and ShowAdTask, which waits for Closed, would never finish.
        /// </summary>
        void HandleAdLoaded(AdType adType)
        {
            var status = adsStatus[adType];
            if (status == Ads.AdStatus.Showing
                || status == Ads.AdStatus.Closed)
            {
                return;
            }

            Debug.LogFormat("Ad {0} Loaded", adType);
            adsStatus[adType] = Ads.AdStatus.Ready;
        }

        void HandleAdFailedLoad(AdType adType, string failMessage)
        {
            Debug.LogFormat("Ad {0} Failed Load: {1}", adType, failMessage);
            // A failure always overwrites the status, which ends any Preloading wait in the
            // coroutines.
            adsStatus[adType] = Ads.AdStatus.Failed;
        }

        void HandleAdOpened(AdType adType)
        {
            Debug.LogFormat("Ad {0} Ad Opened", adType);
            adsStatus[adType] = Ads.AdStatus.Showing;
        }

        void HandleAdClosed(AdType adType)
        {
            Debug.LogFormat("Ad {0} Closed", adType);
            adsStatus[adType] = Ads.AdStatus.Closed;
        }

        public ProviderStatus Status { get; private set; }

        AdRequest BuildAdRequest()
        {
            return new AdRequest.Builder().Build();
        }

        public IObservable<AdStatus> LoadAd(AdType adType)
        {
            // The status is read at call time, before the coroutine starts.
            Debug.LogFormat("Load ad task: {0}, status: {1}", adType, adsStatus[adType]);

            return Observable.FromCoroutine<AdStatus>(observer => LoadAdTask(observer, adType));
        }

        IEnumerator LoadAdTask(IObserver<AdStatus> observer, AdType adType)
        {
            // Another load is already in flight, so no second request is made. This loop has no
            // timeout of its own; it ends when that load's callback or its timeout moves the
            // status off Preloading.
            if (adsStatus[adType] == Ads.AdStatus.Preloading)
            {
                Debug.LogFormat("Already loading, waiting it out");

                while (adsStatus[adType] == Ads.AdStatus.Preloading)
                {
                    yield return null;
                }

                observer.OnNext(adsStatus[adType]);
                observer.OnCompleted();
                yield break;
            }

            // An ad that is already loaded is reported at once without another request.
            if (adsStatus[adType] == Ads.AdStatus.Ready)
            {
                Debug.Log("Ad is ready");
                observer.OnNext(Ads.AdStatus.Ready);
                observer.OnCompleted();
                yield break;
            }
            
            if (adType == AdType.BootAd || adType == AdType.Interstitial)
            {
                var adUnit = SetupInterstitial(adType);

                Debug.LogFormat("Requesting load {0}", adType);

                adUnit.LoadAd(BuildAdRequest());
            }
            else if (adType == AdType.Continue)
            {
                Debug.Log("Requesting reward load");

                RewardBasedVideoAd.Instance.LoadAd(BuildAdRequest(), adUnitIds.rewardedAd);
            }
            else
            {
                Debug.LogErrorFormat("Called load ad on invalid type: {0}", adType);
                observer.OnNext(Ads.AdStatus.Failed);
                observer.OnCompleted();
                yield break;
            }

            // The wait loop below ends as soon as a load, fail, open or close callback moves the
            // status off Preloading.
            adsStatus[adType] = Ads.AdStatus.Preloading;

            // Example: with fallbackTimeout 10 at 60 fps, about 0.0167 is subtracted per frame, so
            // the load gives up and is marked Failed after roughly 600 frames.
            var timeout = settings.fallbackTimeout;
            while (adsStatus[adType] == Ads.AdStatus.Preloading)
            {
                yield return null;

                timeout -= Time.deltaTime;

                if (timeout <= 0f)
                {
                    adsStatus[adType] = Ads.AdStatus.Failed;
                    observer.OnNext(Ads.AdStatus.Failed);
                    observer.OnCompleted();
                    Debug.LogFormat("Timed out loading ad: {0}", adType);
                    yield break;
                }
            }

            // Emits whatever the callback set, usually Ready or Failed.
            observer.OnNext(adsStatus[adType]);
            observer.OnCompleted();
        }

        public AdStatus AdStatus(AdType adType)
        {
            return adsStatus[adType];
        }
        
        public IObservable<AdResult> ShowAd(AdType adType)
        {
            return Observable.FromCoroutine<AdResult>(observer => ShowAdTask(observer, adType));
        }

        /// <summary>
        /// Runs in stages: wait out any load in progress, require Ready, poll the SDK until the ad
        /// reports loaded, show it, wait for the close, then work out the result.
        /// </summary>
        public IEnumerator ShowAdTask(IObserver<AdResult> observer, AdType adType)
        {
            // The frame number tags this task's log lines so they can be matched up.
            var taskHash = Time.frameCount.ToString();

            Debug.LogFormat("Show ad task: {0}, status: {1} - [{2}]", adType, adsStatus[adType], taskHash);

            float timeout = 0f;

            // On this timeout the status stays Preloading; only the load task's own timeout marks
            // it Failed.
            if (adsStatus[adType] == Ads.AdStatus.Preloading)
            {
                Debug.LogFormat("Show ad request while preloading - {0}", adType);

                timeout = settings.fallbackTimeout;

                while (adsStatus[adType] == Ads.AdStatus.Preloading)
                {
                    yield return null;

                    timeout -= Time.deltaTime;

                    if (timeout <= 0f)
                    {
                        Debug.LogWarningFormat("Ad show {0} - timed out", adType);
                        observer.OnNext(AdResult.Failed);
                        observer.OnCompleted();
                        yield break;
                    }
                }
            }

            // Any status other than Ready fails, including Closed after an earlier show. A LoadAd
            // call is therefore needed between shows.
            if (adsStatus[adType] != Ads.AdStatus.Ready)
            {
                Debug.LogWarningFormat("Ad not ready - {0}", adType);

                observer.OnNext(AdResult.Failed);
                observer.OnCompleted();
                yield break;
            }

            bool canShow = false;
            
            if (adType == AdType.Continue)
            {
                // Clearing the flag stops a reward from an earlier show counting for this one.
                didReward = false;
            }

            // HACK: Waiting because Ad says it is loaded when it isn't.
            timeout = settings.fallbackTimeout;
            
            // Each branch waits up to another fallbackTimeout seconds for the SDK's own IsLoaded
            // check, then shows the ad only if that check passes.
            switch (adType)
            {
                case AdType.BootAd:
                    while (!adBoot.IsLoaded() && timeout > 0f)
                    {
                        yield return null;
                        timeout -= Time.deltaTime;
                    }

                    if (adBoot.IsLoaded())
                    {
                        Debug.Log("Showing boot ad");

                        adBoot.Show();
                        canShow = true;
                    }
                    break;
                case AdType.Interstitial:
                    while (!adInterstitial.IsLoaded() && timeout > 0f)
                    {
                        yield return null;
                        timeout -= Time.deltaTime;
                    }

                    if (adInterstitial.IsLoaded())
                    {
                        Debug.Log("Showing interstitial ad");

                        adInterstitial.Show();
                        canShow = true;
                    }
                    break;
                case AdType.Continue:
                    while (!RewardBasedVideoAd.Instance.IsLoaded() && timeout > 0f)
                    {
                        yield return null;
                        timeout -= Time.deltaTime;
                    }

                    if (RewardBasedVideoAd.Instance.IsLoaded())
                    {
                        Debug.LogFormat("Showing rewarded ad [{0}]", taskHash);

                        RewardBasedVideoAd.Instance.Show();
                        canShow = true;
                    }
                    break;
            }

            if (!canShow)
            {
                Debug.LogErrorFormat("Could not load ad for showing - {0} [{1}]", adType, taskHash);
                // Marking the status Failed makes the next LoadAd build a new request instead of
                // returning Ready.
                adsStatus[adType] = Ads.AdStatus.Failed;

                observer.OnNext(AdResult.Failed);
                observer.OnCompleted();
                yield break;
            }

            Debug.LogFormat("Showing ad - {0}, status is {1} [{2}]", adType, adsStatus[adType], taskHash);

            // There is no timeout here. The task finishes only after the close callback sets
            // Closed.
            while (adsStatus[adType] != Ads.AdStatus.Closed)
            {
                yield return null;
            }

            Debug.LogFormat("Ad is now closed - {0} [{1}]", adType, taskHash);

            AdResult result = AdResult.Closed;
            
            if (adType == AdType.Continue)
            {
                // The reward callback may arrive after the close, so the task waits up to
                // rewardTimeout seconds (1 by default) for it.
                if (!didReward)
                {
                    // HACK: Waiting for a while to give it a chance to call the didReward callback.
                    var rewardWait = settings.rewardTimeout;

                    while (rewardWait > 0f && !didReward)
                    {
                        yield return null;
                        rewardWait -= Time.deltaTime;
                    }
                }

                if (didReward)
                {
                    result = AdResult.Rewarded;
                }
            }

            // Boot and interstitial ads always report Closed. Continue reports Rewarded only if
            // the flag was set.
            observer.OnNext(result);
            observer.OnCompleted();

            Debug.LogFormat("Sent result: {0} [{1}]", result, taskHash);
        }
    }
}
