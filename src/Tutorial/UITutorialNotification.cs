/*
 * Shows a tutorial step as a panel with a status icon and text, then marks it done or failed and
 * hides it after a delay. ShowNotification opens the panel with the empty icon and reveals the
 * text one frame later. MarkComplete swaps the icon, plays a sound and starts a hide timer. The
 * timer lives in one field, so a new call or an explicit hide cancels the earlier one.
 */
using Brinonor.OilHunt2;
using Brinonor.OilHunt2.Tutorial;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using System;

namespace Brinonor.OilHunt2.Tutorial {
  public class UITutorialNotification : UIPanel {
    [SerializeField]protected RectTransform layout;
    [SerializeField]protected Image imageStatus;
    [SerializeField]protected TMPro.TextMeshProUGUI labelStatus;
    [SerializeField]protected Sprite notifEmpty;
    [SerializeField]protected Sprite notifDone;
    [SerializeField]protected Sprite notifIncomplete;
    [SoundGroup]
    [SerializeField] protected string completeSound;
    [SoundGroup]
    [SerializeField] protected string incompleteSound;
    IDisposable hideNotfications;
    /// <summary>
    /// True from MarkComplete until the next ShowNotification, while a hide is scheduled.
    /// </summary>
    public bool WillHide { get; protected set; }
    public override void ShowPanel(bool show) {
      base.ShowPanel(show);
      // Cancels the pending hide timer so it cannot hide a later notification.
      if(show == false && hideNotfications != null) {
        hideNotfications.Dispose();
        hideNotfications = null;
      }
    }
    public void ShowNotification(string text) {
      if(hideNotfications != null) hideNotfications.Dispose();
      WillHide = false;

      ShowPanel(true);

      imageStatus.sprite = notifEmpty;
      imageStatus.SetNativeSize();
      labelStatus.text = text;
      labelStatus.gameObject.SetActive(false);

      // HACK: Show after a frame so UI can be finished...
      Observable.TimerFrame(1, FrameCountType.Update).Subscribe(_ => {
        labelStatus.gameObject.SetActive(true);
      });
    }
    public void MarkComplete(bool complete, float displayTime) {
      if(hideNotfications != null) hideNotfications.Dispose();
      WillHide = true;
      imageStatus.sprite = complete? notifDone : notifIncomplete;
      imageStatus.SetNativeSize();

      MasterAudio.PlaySound(complete? completeSound : incompleteSound);

      float time = displayTime;
      // The transition time is taken off so the panel is fully gone at displayTime; e.g. 3 s with
      // a 0.5 s transition starts hiding at 2.5 s.
      if(animationSettings.Animate) time -= animationSettings.TransitionTime;

      hideNotfications = Observable.Timer(TimeSpan.FromSeconds(time)).Subscribe(_ => {
        ShowPanel(false);
      });

    }
  }
}
