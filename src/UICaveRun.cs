/*
 * Creates and manages the left and right pipe-drop buttons shown while the player is over a cave.
 * Setup must run first: it subscribes to the manager's over-cave event, instantiates both buttons
 * from one prefab, parents them to their roots and applies the saved button side. btnList holds
 * the buttons that ShowButtons and SetButtonAttention act on, either both or one side. A press
 * drops a pipe and, when no side is recorded yet, saves the pressed side as the player's choice.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;
using UniRx;
using UniRx.Triggers;
using Brinonor.OilHunt2;
using System;
using UnityEngine.EventSystems;

namespace Brinonor.OilHunt2 {
  public class UICaveRun : MonoBehaviour
  {
    public static string SIDE_OPTION_KEY = "BtnSide";
    [SerializeField]protected UIPipeButton prefabButton;
    [SerializeField]protected RectTransform rootLeft;
    [SerializeField]protected RectTransform rootRight;
    private GameManagerBase game;
    private UIPipeButton btnLeft;
    private UIPipeButton btnRight;
    /// <summary>
    /// Starts as NoSide in Setup and changes only in HandleBtnDown, so the first press after Setup
    /// records a side.
    /// </summary>
    private ButtonSide displaySide;
    private UIPipeButton[] btnList = new UIPipeButton[0];


    public bool IsReacting { get; set; }
    public bool IsPressing { get; protected set; }
    public bool ButtonsShowing { get; protected set; }
    public void Setup(GameManagerBase mgr) {
      game = mgr;
      IsReacting = true;
      IsPressing = false;
      mgr.OnOverCave += HandleOverCave;

      btnLeft = Instantiate(prefabButton);
      btnRight = Instantiate(prefabButton);
      btnLeft.CaveRunUI = this;
      btnRight.CaveRunUI = this;

      SetupBtnHandlers(btnLeft.Button, true, rootLeft);
      SetupBtnHandlers(btnRight.Button, false, rootRight);

      var btnLeftGo = btnLeft.gameObject;
      var btnRightGo = btnRight.gameObject;
      btnLeftGo.SetActive(false);
      btnRightGo.SetActive(false);

      displaySide = ButtonSide.NoSide;
      btnList = new UIPipeButton[2] { btnLeft, btnRight };

      // Observe button side
      var btnSideProp = AppManager.Instance.PlayerData.buttonSide;
      btnSideProp.TakeUntilDestroy(this).Subscribe(HandleButtonSideChange);

      // Do the initial setup
      var currentSide = btnSideProp.Value;
      HandleButtonSideChange(currentSide);
    }
    private void HandleButtonSideChange(string s) {
      // Reset visibility
      btnLeft.gameObject.SetActive(false);
      btnRight.gameObject.SetActive(false);
      btnLeft.isShowing = false;
      btnRight.isShowing = false;

      // Any string other than the three side names leaves btnList as it was.
      if(s.Equals(ButtonSide.NoSide.ToString())) {
        btnList = new UIPipeButton[2] { btnLeft, btnRight };
      } else if(s.Equals(ButtonSide.Left.ToString())) {
        btnList = new UIPipeButton[1] { btnLeft };
      } else if(s.Equals(ButtonSide.Right.ToString())) {
        btnList = new UIPipeButton[1] { btnRight };
      }

      // Both buttons are reset first, so only the buttons in the new btnList end up shown.
      ShowButtons(true);
    }
    private void SetupBtnHandlers(Button btn, bool isLeft, RectTransform parent) {
      btn.OnPointerDownAsObservable().TakeUntilDestroy(this).Subscribe(data => {
        HandleBtnDown(isLeft);
      });
      btn.OnPointerUpAsObservable().TakeUntilDestroy(this).Subscribe(data => {
        HandleBtnUp();
      });

      var btnTransform = btn.transform;
      // The buttons are instantiated without a parent, so each is moved under its root and
      // centered on it.
      btnTransform.SetParent(parent);
      btnTransform.localPosition = Vector3.zero;
    }
    private void HandleBtnUp() {
      IsPressing = false;
    }
    private void HandleBtnDown(bool isLeft) {
      IsPressing = true;
      ExecuteDrop();

      // Only save the first choice, if there's no default already
      if(displaySide != ButtonSide.NoSide) return;
      if(AppManager.Instance == null) return;

      displaySide = ButtonSide.Left;
      var altBtn = btnRight.gameObject;
      btnList = new UIPipeButton[1] { btnLeft };
      if(!isLeft) {
        displaySide = ButtonSide.Right;
        altBtn = btnLeft.gameObject;
        btnList = new UIPipeButton[1] { btnRight };
      }
      var currentSide = displaySide.ToString();
      // Writes the pressed side to player data and saves it at once.
      AppManager.Instance.PlayerData.buttonSide.Value = currentSide;
      AppManager.Instance.DataSave();
    }
    protected void OnDestroy() {
      if(game != null) game.OnOverCave -= HandleOverCave;
    }

    void HandleOverCave(bool isOver) {
      ButtonUpdate(isOver);
    }
    public void ButtonUpdate(bool isOver) {
      // Over-cave changes are ignored while reacting is off or the manager disallows digging, so
      // the buttons keep their state.
      if(!IsReacting || !game.DigAllowed) return;
      ShowButtons(isOver);
    }

    /// <summary>
    /// Buttons stay hidden unless showButtons is passed, so showing the UI alone leaves them off.
    /// </summary>
    public void ShowUI(bool show, bool showButtons = false) {
      gameObject.SetActive(show);
      ShowButtons(showButtons);
    }
    public void ShowButtons(bool show) {
      ButtonsShowing = show;
      foreach (var btn in btnList) {
        btn.Show(show);
      }
    }
    public void SetButtonAttention(bool attention) {

      foreach (var btn in btnList) {
        btn.Attention = attention;
      }
    }
    public void ExecuteDrop() {
      game.DropPipe();
    }
  }
}
