/*
 * Runs the continue offer shown when a run ends, plus the oil flood meter on the same panel.
 * ShowContinue stores the continue and end callbacks, starts a per-frame countdown and opens the
 * panel. The player continues through a rewarded ad or a continue token, taps the background to
 * speed the countdown, or lets it reach zero. HideContinue is the shared exit: it calls one of the
 * two callbacks, disables both buttons and clears the callbacks and timer.
 */
using UnityEngine;
using System;

using UnityEngine.UI;
using UniRx;
using DG.Tweening;
using TMPro;
using DarkTonic.MasterAudio;
using Brinonor.OilHunt2.Ads;
using UnityToolbag.TextSource;
using Brinonor.OilHunt2.Store;

namespace Brinonor.OilHunt2 {
  public class UIContinue : UIPanel {
    #region Ad Properties
    [Header("Main")]
    [SerializeField]protected TextMeshProUGUI labelCounter;
    [TextSourceId][SerializeField]protected string countdownTextId;
    [TextSourceId]
    [SerializeField]protected string adContinueFailed;
    [TextSourceId]
    [SerializeField]protected string adCannotShow;
    [SerializeField]protected Button btnBackground;

    [SerializeField]protected Button btnContinueAd;
    [SerializeField]protected Button btnContinueCurrency;
    [SerializeField]protected UIStoreInterface store;
    [SerializeField]protected GameObject btnPause;
    #endregion

    #region Oil Flood
    [Header("Oil Flood")]
    [SerializeField]protected TextMeshProUGUI labelFlood;
    [TextSourceId]
    [SerializeField]protected string txtLabelFlood;
    [SerializeField]protected Image imgFloodProgress;
    [SerializeField]protected RectTransform rectFaucet;
    [SoundGroup]
    [SerializeField]protected string sfxFaucet;
    #endregion

    #region Animation
    [Header("Oil Flood Anims")]
    [SerializeField]protected float fillTime;
    [SerializeField]protected float fillWait;
    [SerializeField]protected float faucetTurnAngle;
    [SerializeField]protected float faucetTurnTime;
    [SerializeField]protected float drainTime;
    #endregion


    GameManagerBase manager;
    System.Action<bool> onContinue;
    System.Action onEnd;
    float continueCounter;
    IDisposable continueTimer;

    protected override void Setup() {
      // Runs once: a set manager means handlers are already attached; with no game manager the
      // panel hides instead.
      if(manager != null) return;
      manager = GameManagerBase.Instance;
      if(manager == null) {
        ShowPanel(false);
        return;
      }

      if(btnContinueAd != null) {
        btnContinueAd.onClick.AddListener(HandleAdContinuePress);
      }
      if(btnContinueCurrency != null) {
        btnContinueCurrency.onClick.AddListener(HandleCurrencyPress);
      }
      if(btnBackground != null) {
        btnBackground.onClick.AddListener(HandleBackgroundPress);
      }
    }
    public override void ShowPanel(bool show) {
      base.ShowPanel(show);
      if(!show) return;
      btnContinueAd.interactable = true;
      btnContinueCurrency.interactable = true;

      // Oil Flood
      rectFaucet.localRotation = Quaternion.identity;
      var data = AppManager.Instance;
      var leftCount = data.PlayerData.oilFloodCount.Value;
      // The total comes from the flood sequence at the player's current index and the fill is the
      // used share; e.g. total 5 with 2 left gives 3/5 = 0.6.
      var totalCount = GameSettings.Instance.party.oilFloodSequence[data.PlayerData.oilFloodIndex];
      var diffCount = totalCount - leftCount;
      float newFill = (float)diffCount / totalCount;

      imgFloodProgress.fillAmount = newFill;
      labelFlood.text = GetFloodText(leftCount);
    }
    public override void Focus(bool isFocused) {
      if(btnPause != null) {
        btnPause.SetActive(!isFocused);
      }
      if(UITokenCounter.Instance != null) {
        UITokenCounter.Instance.Show(isFocused);
      }
    }
    protected override void OnDisable() {
      base.OnDisable();
      Focus(false);
    }
    public void CancelContinue() {
      HideContinue(false, false);
    }
    void HandleAdContinuePress() {
      var appMgr = AppManager.Instance;
      if(appMgr == null || appMgr.Ads == null) return;
      // With no continue ad available, the ad button is disabled and a message shown while the
      // countdown keeps running.
      if(!appMgr.Ads.CanShowUserAds(AdType.Continue, false)) {
        btnContinueAd.interactable = false;
        var errMsg = TextSource.Instance.GetText(adCannotShow, "Sorry, No ads to show at this time");
        appMgr.Modal.ShowModal(errMsg, null, true);
        return;
      }

      // The countdown stops before the ad so it cannot end the offer mid-ad; disposing it also
      // hides the counter label through DoOnCancel.
      if(continueTimer != null) continueTimer.Dispose();
      continueTimer = null;

      // Game time freezes while the ad plays and resumes when it closes, whatever the result.
      Time.timeScale = 0;
      Debug.LogFormat("Show continue ad");
      appMgr.Ads.ShowAd(AdType.Continue).TakeUntilDestroy(this).Subscribe(result => {
        Debug.LogFormat("Continue ad closed: {0}", result);
        Time.timeScale = 1;

        var rewarded = result == AdResult.Rewarded;
        if(!rewarded) {
          var errMsg = TextSource.Instance.GetText(adContinueFailed, "Ad reward not given");
          appMgr.Modal.ShowModal(errMsg, null, true);
        }

        // Only a Rewarded result continues; any other result ends the run after the failure
        // message.
        HideContinue(rewarded, false);
      });
    }
    void HandleCurrencyPress() {
      if(continueTimer != null) continueTimer.Dispose();
      continueTimer = null;

      var appMgr = AppManager.Instance;
      var playerData = appMgr.PlayerData;
      var tokenCount = playerData.continueTokenCount.Value;
      // With no tokens the countdown stays stopped and the store opens if ready; if the store is
      // not ready the run ends.
      if(tokenCount == 0) {
        var storeReady = appMgr.Store.IsInitialized;
        if(storeReady) {
          store.ShowPanel(true);

        } else {
          // Can't buy tokens with real money... this is a continue :(
          HideContinue(false, true);
        }
      } else {
        // Spends one token and passes true so the continue callback knows currency was used.
        var doContinue = playerData.continueTokenCount.Value > 0;
        if(doContinue) playerData.continueTokenCount.Value--;
        HideContinue(doContinue, true);
      }
    }

    void HandleBackgroundPress() {
      continueCounter -= 1;
    }

    void HideContinue(bool doContinue, bool useCurrency) {
      if(doContinue) {
        if(onContinue != null) onContinue(useCurrency);
      } else {
        if(onEnd != null) onEnd();
      }

      // Both buttons stay disabled until ShowPanel re-enables them, blocking a second continue
      // from this offer.
      btnContinueAd.interactable = false;
      btnContinueCurrency.interactable = false;
      if(continueTimer != null) continueTimer.Dispose();
      onContinue = null;
      onEnd = null;
      continueTimer = null;
    }
    public void ShowContinue(bool allowAd, System.Action<bool> onContinue, System.Action onEnd) {
      Debug.LogFormat("Show continue, allow ad: {0}", allowAd);
      btnContinueAd.gameObject.SetActive(allowAd);
      this.onContinue = onContinue;
      this.onEnd = onEnd;

      labelCounter.gameObject.SetActive(true);
      // The counter starts from the party setting and EveryUpdate lowers it by frame time;
      // DoOnCancel hides the label when the timer is disposed.
      continueCounter = GameSettings.Instance.party.continueTimer;
      continueTimer = Observable.EveryUpdate().TakeUntilDestroy(this).DoOnCancel(() => {
        if(labelCounter != null) {
          labelCounter.gameObject.SetActive(false);
        }
      }).Subscribe(CountDownTimer);

      ShowPanel(true);
    }
    void CountDownTimer(long l) {
      continueCounter -= Time.deltaTime;
      continueCounter = Mathf.Max(continueCounter, 0);
      if(labelCounter != null) {
        // The label floors, so 2.7 seconds left shows 2; the offer ends on the frame the counter
        // reaches zero.
        var newCounter = Mathf.FloorToInt(continueCounter).ToString();
        labelCounter.text = newCounter;
      }
      if(continueCounter <= 0) {
        HideContinue(false, false);
      }
    }
    public void ClearTimer() {
      // While the countdown runs, its next tick then ends the offer with no continue.
      continueCounter = 0;
    }

    // Oil Flood anims
    public void AnimateOilFlood(bool isFlooding, System.Action onComplete) {
      var data = AppManager.Instance;
      var leftCount = data.PlayerData.oilFloodCount.Value;
      var totalCount = GameSettings.Instance.party.oilFloodSequence[data.PlayerData.oilFloodIndex];
      var diffCount = totalCount - leftCount;
      float newFill = (float)diffCount / totalCount;

      if(isFlooding) newFill = 1;
      Sequence s = DOTween.Sequence().OnComplete(() => {
        if(onComplete != null) onComplete();
      });
      s.Append(imgFloodProgress.DOFillAmount(newFill, fillTime))
      .AppendCallback(() => {
        labelFlood.text = GetFloodText(leftCount);
      });
      // On a flood the faucet turns by faucetTurnAngle, the meter drains to 0 and a sound plays,
      // all starting together; then the label shows the full total again.
      if(isFlooding) {
        s.Append(DOTween.Sequence().InsertCallback(0, () => {
          MasterAudio.PlaySound(sfxFaucet);
        }).Insert(0, imgFloodProgress.DOFillAmount(0, drainTime))
        .Insert(0, rectFaucet.DOLocalRotate(new Vector3(0, 0, faucetTurnAngle), faucetTurnTime, RotateMode.LocalAxisAdd))
        .AppendCallback(() => {
          labelFlood.text = GetFloodText(totalCount);
        })
        );
      }
      // onComplete runs only after this closing fillWait pause.
      s.AppendInterval(fillWait);
      s.Play();
    }
    protected string GetFloodText(int totalCount) {
      // The text for the id, with the id as fallback, gets {0} replaced by the count before
      // ParseLocalize runs.
      string str = TextSource.Instance.GetText(txtLabelFlood, txtLabelFlood).Replace("{0}", totalCount.ToString());
      str = TextSource.ParseLocalize(str);
      return str;
    }
  }
}
