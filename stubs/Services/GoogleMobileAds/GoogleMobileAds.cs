// Plain stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api), the ad service: loading
// raises OnAdLoaded (or OnAdFailedToLoad for an empty ad unit id) on a later frame; Show raises
// opening (and started for the video) at once, then on a later frame rewarded (video only) and
// closed. After a show the ad is no longer loaded; a destroyed interstitial raises no more loads.
// No ad is displayed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// Empty in this stub, so a handler finds no reward type or amount, unlike the SDK's Reward,
    /// which carries both.
    /// </summary>
    public class Reward : EventArgs
    {
    }

    public class InterstitialAd
    {
        readonly string adUnitId;
        bool loaded, destroyed;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request)
        {
            AdsHost.Load(adUnitId, () => !destroyed, () =>
            {
                loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            }, args => OnAdFailedToLoad?.Invoke(this, args));
        }

        public bool IsLoaded() => loaded;

        public void Destroy()
        {
            destroyed = true;
            loaded = false;
        }

        public void Show()
        {
            if (!IsLoaded())
            {
                return;
            }
            loaded = false;
            AdsHost.shown.Add(adUnitId);
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            ServiceQueue.Later(() => OnAdClosed?.Invoke(this, EventArgs.Empty));
        }
    }

    public class RewardBasedVideoAd
    {
        static RewardBasedVideoAd instance;
        string adUnitId;
        bool loaded;

        static RewardBasedVideoAd()
        {
            EngineHost.ResetHook += () => instance = null;
        }

        RewardBasedVideoAd()
        {
        }

        public static RewardBasedVideoAd Instance => instance ?? (instance = new RewardBasedVideoAd());

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            this.adUnitId = adUnitId;
            AdsHost.Load(adUnitId, () => instance == this, () =>
            {
                loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            }, args => OnAdFailedToLoad?.Invoke(this, args));
        }

        public bool IsLoaded() => loaded;

        public void Show()
        {
            if (!loaded)
            {
                return;
            }
            loaded = false;
            AdsHost.shown.Add(adUnitId);
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            ServiceQueue.Later(() =>
            {
                if (instance != this)
                {
                    return;
                }
                // The reward is raised on every show, just before closing. The real SDK raises it
                // only when the user has watched the video far enough to earn it.
                OnAdRewarded?.Invoke(this, new Reward());
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }

    // Host/test side of the ad service stand-in (not part of the SDK): the ad unit ids of every ad
    // shown.
    public static class AdsHost
    {
        internal static readonly List<string> shown = new List<string>();

        static AdsHost()
        {
            EngineHost.ResetHook += () => shown.Clear();
        }

        public static IReadOnlyList<string> Shown => shown;

        internal static void Load(string adUnitId, Func<bool> alive, Action loaded, Action<AdFailedToLoadEventArgs> failed)
        {
            bool fail = string.IsNullOrEmpty(adUnitId);
            ServiceQueue.Later(() =>
            {
                if (!alive())
                {
                    return;
                }
                if (fail)
                {
                    failed(new AdFailedToLoadEventArgs { Message = "Invalid ad unit id" });
                }
                else
                {
                    loaded();
                }
            });
        }
    }
}
