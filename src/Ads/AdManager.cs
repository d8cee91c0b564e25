namespace Brinonor.OilHunt2.Ads
{
    using System;
    using System.Collections;
    using UniRx;

    /// <summary>
    /// The app's ads: runs the chosen provider, loading an ad before it is shown, and keeps the ad
    /// tier (NoAds after a purchase).
    /// </summary>
    public class AdManager
    {
        private readonly IAdProvider provider;

        public AdManager(IAdProvider provider)
        {
            this.provider = provider;
        }

        public AdTier Tier { get; private set; }

        public IObservable<Unit> Initialize()
        {
            return provider.Initialize();
        }

        public void AdTierSet(AdTier tier)
        {
            Tier = tier;
        }

        /// <summary>
        /// Ads the player asks for (a rewarded continue) ignore the tier unless checkTier is set.
        /// </summary>
        public bool CanShowUserAds(AdType adType, bool checkTier)
        {
            if (checkTier && Tier == AdTier.NoAds)
            {
                return false;
            }
            return provider.Status == ProviderStatus.Ready && provider.AdStatus(adType) != AdStatus.Showing;
        }

        public IObservable<AdResult> ShowAd(AdType adType)
        {
            return Observable.FromCoroutine<AdResult>(observer => ShowTask(observer, adType));
        }

        private IEnumerator ShowTask(IObserver<AdResult> observer, AdType adType)
        {
            var status = AdStatus.Failed;
            var done = false;
            provider.LoadAd(adType).Subscribe(s => status = s, e => done = true, () => done = true);
            while (!done)
            {
                yield return null;
            }

            var result = AdResult.Failed;
            if (status == AdStatus.Ready)
            {
                done = false;
                provider.ShowAd(adType).Subscribe(r => result = r, e => done = true, () => done = true);
                while (!done)
                {
                    yield return null;
                }
            }

            observer.OnNext(result);
            observer.OnCompleted();
        }
    }
}
