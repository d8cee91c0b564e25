/*
 * Start-screen controller. Init connects the play button to StartMenu, refreshes the play label,
 * fills and shows the quest display, hides the settings, store and token panels, and starts an
 * endless pulse on the main button. HideButtons and ShowButtons slide the button group vertically
 * with DOTween. They use isAnimatingButtons to ignore calls during a slide and isButtonsShowing to
 * avoid showing twice, and the group stays non-interactable while a slide runs. The read-only
 * properties give other code access to the serialized references.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using UnityToolbag.TextSource;

namespace Brinonor.OilHunt2
{
	public class UIStartMenu : MonoBehaviour
	{
		[SerializeField] protected UILevelProgress levelProgress;
		[SerializeField] protected UIPanel panelSettings;
		[SerializeField] protected UIPanel panelStore;
		[SerializeField] protected UIQuestDisplay questDisplay;
		[SerializeField] protected TextMeshProUGUI labelPlay;
		[SerializeField] protected GameObject buttonRoot;
		[SerializeField] protected CanvasGroup buttonGroup;
		[SerializeField] protected Button btnPlay;
		[SerializeField] protected Button btnSettings;
		[SerializeField] protected Button btnStore;
		[SerializeField] protected UIStartPopup buttonPopup;
		[SerializeField] protected UITokenCounter tokenCount;
		[Header("Button Anim")]
		[SerializeField] protected float hideTime;
		[SerializeField] protected RectTransform mainButton;
		[SerializeField] protected float scaleUp;
		[SerializeField] protected float scaleTime;
		/// <summary>
		/// Number of grow-and-shrink pulses per cycle. The yoyo tween loops loops*2 times because
		/// each pulse is one grow plus one shrink, so loops = 2 gives four legs. Each cycle then
		/// scales back to one, waits pause seconds and repeats forever.
		/// </summary>
		[SerializeField] protected int loops;
		[SerializeField] protected float pause;
		[SerializeField] protected Ease ease;

		/// <summary>
		/// True while a slide tween is running; it is set before the tween starts and cleared in
		/// the tween's OnComplete.
		/// </summary>
		private bool isAnimatingButtons;
		private bool isButtonsShowing;

		public GameObject ButtonRoot { get { return buttonRoot; } }
		public CanvasGroup ButtonGroup { get { return buttonGroup; } }
		public Button BtnPlay { get { return btnPlay; } }
		public Button BtnSettings { get { return btnSettings; } }
		public Button BtnStore { get { return btnStore; } }
		public UIStartPopup ButtonPopup { get { return buttonPopup; } }
		public TextMeshProUGUI LabelPlay { get { return labelPlay; } }
		public UIQuestDisplay QuestDisplay { get { return questDisplay; } }
		public UILevelProgress LevelProgress { get { return levelProgress; } }
		public UIPanel PanelSettings { get { return panelSettings; } }
		public UIPanel PanelStore { get { return panelStore; } }
		/// <summary>
		/// When set, ShowButtons returns at once, so other code can keep the buttons hidden.
		/// </summary>
		public bool IgnoreShowButton { get; set; }
		
		public void Init(StartMenu start) {
			btnPlay.onClick.AddListener(start.ButtonStartGame);

			// Might as well use the pefabs existing textsource instead of just another copy
			TextSourceField textData = labelPlay.GetComponent<TextSourceField>();
			if (textData != null) {
				textData.TextSourceUpdate();
			}
			
			// Setup the buttons
			AppManager app = AppManager.Instance;
			QuestManager quests = app.Quests;

			questDisplay.QuestUpdate(quests);
			questDisplay.ShowPanel(true);

			panelSettings.ShowPanel(false);
			panelStore.ShowPanel(false);

			if (tokenCount != null) {
				tokenCount.Setup();
				tokenCount.Show(false);
			}

			// Startup animations
			DOTween.Sequence()
				.Append(
					mainButton.DOScale(new Vector3(scaleUp,scaleUp,scaleUp), scaleTime).SetEase(ease).SetLoops(loops*2, LoopType.Yoyo)
				)
				.Append(
					mainButton.DOScale(Vector3.one, scaleTime).SetEase(ease)
				)
				.AppendInterval(pause)
				.SetLoops(-1)
				.Play();
		}

		public void HideButtons() {
			if (isAnimatingButtons) {
				return;
			}
			isAnimatingButtons = true;
			isButtonsShowing = false;
			buttonGroup.interactable = false;

			// Closes the popup before the slide so that it does not stay open over hidden buttons.
			buttonPopup.OpenMenu(false);

			RectTransform rTran = buttonGroup.GetComponent<RectTransform>();
			if (rTran == null) {
				return;
			}
			// The group slides down to y = -170 over hideTime. On completion it becomes
			// interactable again and isAnimatingButtons clears, so that ShowButtons can run.
			rTran.DOAnchorPosY(-170f, hideTime).SetEase(Ease.InBack).OnComplete(() => {
				buttonGroup.interactable = true;
				isAnimatingButtons = false;
			});
		}

		public void ShowButtons() {
			if (IgnoreShowButton) {
				return;
			}
			if (isAnimatingButtons || isButtonsShowing) {
				return;
			}

			isButtonsShowing = true;
			isAnimatingButtons = true;
			buttonGroup.interactable = false;
			// The root is activated before the tween so the group is visible while it slides in.
			buttonRoot.SetActive(true);
			RectTransform rTran = buttonGroup.GetComponent<RectTransform>();
			if (rTran == null) {
				return;
			}

			// From() makes y = -170 the starting value and the anchored Y at call time the end
			// value, animated over one second with an overshooting ease.
			rTran.DOAnchorPosY(-170f, 1f).From().SetEase(Ease.OutBack).OnComplete(() => {
				isAnimatingButtons = false;
				buttonGroup.interactable = true;
			});
		}
	}
}
