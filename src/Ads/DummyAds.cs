/*
 * An ad provider with no SDK behind it. It always reports Ready, completes every load at once, and
 * passes shows to AppManager's dummy panel when one exists, otherwise finishing immediately with
 * Closed.
 */
namespace Brinonor.OilHunt2.Ads
{
    using Ads;
    using System;
    using System.Collections;
    using UnityEngine;
    using UniRx;

    public class DummyAds : IAdProvider
    {
        public DummyAds()
        {

        }

        public IObservable<Unit> Initialize()
        {
            return Observable.FromCoroutine(Init);
        }

        IEnumerator Init(CancellationToken cancel)
        {
            yield break;
        }

        public ProviderStatus Status
        {
            get
            {
                return ProviderStatus.Ready;
            }
        }
        
        public IObservable<AdStatus> LoadAd(AdType adType)
        {
            // adType is ignored. The micro-coroutine emits Ready and completes on its first step.
            return Observable.FromMicroCoroutine<AdStatus>(FakeAdLoad);
        }

        IEnumerator FakeAdLoad(IObserver<AdStatus> observer)
        {
            observer.OnNext(Ads.AdStatus.Ready);
            observer.OnCompleted();
            yield break;
        }

        public AdStatus AdStatus(AdType adType)
        {
            return Ads.AdStatus.Ready;
        }

        public IObservable<AdResult> ShowAd(AdType adType)
        {
            // When the panel exists, the result comes from whichever of its buttons the player
            // presses.
            if (AppManager.Instance.DummyAds != null)
                return AppManager.Instance.DummyAds.ShowAd();

            return Observable.FromMicroCoroutine<AdResult>(ShowFallback);
        }

        IEnumerator ShowFallback(IObserver<AdResult> observer)
        {
            observer.OnNext(AdResult.Closed);
            observer.OnCompleted();
            yield break;
        }
    }
}
