/*
 * Binds the in-game HUD to the game manager's reactive values and exposes its child panels through
 * a static instance. Start publishes the instance and hides the token counter. OnEnable, on its
 * first run with a manager present, subscribes the oil ratio, pause panel and debug labels, and
 * hides the continue and game-over panels. Without a manager the HUD deactivates itself, and
 * OnDestroy clears the instance.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Brinonor.OilHunt2 {
  public class GameUI : MonoBehaviour
  {
    /// <summary>
    /// Null until Start runs and again after OnDestroy.
    /// </summary>
    public static GameUI Instance { get; protected set; }
    public UICaveRun CaveRun { get { return caveRun; } }
    public UIContinue Continue { get { return continueUI; } }
    public UIGameOver GameOver { get { return gameOver; } }
    public UIPause PauseUI { get { return pauseUI; } }
    public Button PauseButton { get { return pauseButton; } }
    [SerializeField]protected UICaveRun caveRun;
    [SerializeField]protected UIPause pauseUI;
    [SerializeField]protected Button pauseButton;
    [SerializeField]protected UIContinue continueUI;
    [SerializeField]protected UIGameOver gameOver;
    [SerializeField]protected GameObject mainUI;
    [SerializeField]protected UITokenCounter tokenCounter;
    [SerializeField]protected Image oilRatio;
    [SerializeField]protected TMPro.TextMeshProUGUI labelOilRatio;

    #region Debug
    [Header("Debug Labels")]
    [SerializeField]protected Text labelEnergy;
    [SerializeField]protected Text labelOilCollected;
    private string textEnergy;
    private string textOilCollected;
    #endregion

    private GameManagerBase manager;

    private void Start() {
      Instance = this;
      if(tokenCounter != null) {
        tokenCounter.Setup();
        tokenCounter.Show(false);
      }
    }
    private void OnDestroy() {
      Instance = null;
    }

    void SetOilRatio(float f) {
      oilRatio.fillAmount = f;
      // The fill takes the raw value, but the label is clamped to 0–1 and floored, so 0.876 shows
      // 87% and 1.3 shows 100%.
      var percent = (int)Mathf.Floor(Mathf.Clamp01(f) * 100);
      labelOilRatio.text = string.Format("{0}%", percent);
    }
    void OnEnable() {
      // Keeps a disable and re-enable from adding a second set of subscriptions.
      if(manager != null) return;
      manager = GameManagerBase.Instance;
      if(manager != null) {
        SetOilRatio(0);
        manager.EnergyRatio.TakeUntilDestroy(this).Subscribe(SetOilRatio);
        manager.GamePaused.Subscribe(pauseUI.ShowPanel);

        if(continueUI != null) continueUI.ShowPanel(false);
        if(gameOver != null) gameOver.ShowPanel(false);


        #region Debug Lines
        // The label's initial text is kept once and reused as the prefix for every update.
        if(string.IsNullOrEmpty(textEnergy)) textEnergy = labelEnergy.text;
        if(string.IsNullOrEmpty(textOilCollected)) textOilCollected = labelOilCollected.text;

        manager.PlayerEnergy.TakeUntilDestroy(this).SubscribeToText(labelEnergy, f => {
          // Energy rounds up and never shows below zero, e.g. 2.1 shows 3 and -0.5 shows 0.
          return string.Format("{0}: {1}", textEnergy, Mathf.Max(Mathf.CeilToInt(f), 0).ToString("D"));
        });
        manager.PlayerOilCollected.TakeUntilDestroy(this).SubscribeToText(labelOilCollected, f => {
          return string.Format("{0}: {1}", textOilCollected, Mathf.CeilToInt(f).ToString("D"));
        });
        #endregion
      } else {
        gameObject.SetActive(false);
      }
    }
  }
}
