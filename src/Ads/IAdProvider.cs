namespace Brinonor.OilHunt2.Ads
{
    using System;
    using UniRx;

    public enum AdType
    {
        BootAd,
        Interstitial,
        Continue
    }

    public enum AdStatus
    {
        NotReady,
        Preloading,
        Ready,
        Showing,
        Closed,
        Failed
    }

    public enum AdResult
    {
        Closed,
        Rewarded,
        Failed
    }

    public enum ProviderStatus
    {
        Initializing,
        Ready,
        Failed
    }

    public enum AdTier
    {
        AllAds,
        NoAds
    }

    /// <summary>
    /// An ad network behind AdManager: it loads and shows one ad of each type at a time.
    /// </summary>
    public interface IAdProvider
    {
        IObservable<Unit> Initialize();
        ProviderStatus Status { get; }
        IObservable<AdStatus> LoadAd(AdType adType);
        AdStatus AdStatus(AdType adType);
        IObservable<AdResult> ShowAd(AdType adType);
    }
}
