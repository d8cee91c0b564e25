/*
 * A UI panel that imitates an ad. ShowAd opens the panel, waits each frame until a button picks a
 * result, then emits that result and hides the panel.
 */
namespace Brinonor.OilHunt2.Ads
{
    using System;
    using System.Collections;
    using UnityEngine;
    using UniRx;

    public class UIDummyAd : UIPanel
    {
        bool adClosed;
        AdResult result;

        public static UIDummyAd Instance { get; protected set; }

        protected override void Setup()
        {
            ShowPanel(showState);
        }

        public IObservable<AdResult> ShowAd()
        {
            return Observable.FromCoroutine<AdResult>(AdResponse);
        }

        IEnumerator AdResponse(IObserver<AdResult> observable)
        {
            // Clearing the flag first stops an earlier button press from ending this show at once.
            adClosed = false;
            ShowPanel(true);

            while (!adClosed)
            {
                yield return null;
            }

            observable.OnNext(result);
            observable.OnCompleted();

            ShowPanel(false);
        }

        /// <summary>
        /// The result is set before the flag so the waiting coroutine reads the chosen value.
        /// </summary>
        public void ButtonClose()
        {
            result = AdResult.Closed;
            adClosed = true;
        }

        public void ButtonReward()
        {
            result = AdResult.Rewarded;
            adClosed = true;
        }
    }
}
