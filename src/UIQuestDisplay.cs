/*
 * Shows quest progress as a queue of snapshots. QuestUpdate fills the queue from a QuestManager:
 * optionally the previous quest, then a copy of it with a full bar, then the next quest. OnEnable
 * shows the first snapshot at once, then steps through the rest on a timer, tweening the fill bar
 * and playing a sound and particles when the quest number changes. QuestUpdate must run before the
 * panel is enabled, because OnEnable only reads the queue and flags it left behind.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityToolbag.TextSource;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

namespace Brinonor.OilHunt2
{
	public class UIQuestDisplay : UIPanel
	{
		[Header("In Progress")]
		[SerializeField] protected GameObject rootInProgress;
		[SerializeField] protected TextMeshProUGUI labelNextUnlock;
		[SerializeField] protected TextMeshProUGUI labelAreaName;
		[SerializeField] protected TextMeshProUGUI labelProgressCounter;
		[SerializeField] protected TextMeshProUGUI labelMissionCount;
		[SerializeField] protected Image imageProgress;
		[Header("Complete")]
		[SerializeField] protected GameObject rootComplete;
		[Header("Texts")]
		[TextSourceId]
		[SerializeField] protected string unlockId;
		[Header("Animations")]
		[SerializeField] protected float textDisplayTime;
		[SerializeField] protected Vector3 alertScale;
		[SerializeField] protected float alertTime;
		[SerializeField] protected float fillTime;
		[SerializeField] protected float hideTime;
		[SoundGroup]
		[SerializeField] protected string sfxLevelUp;
		[SerializeField] protected ParticleSystem fxWin;

		/// <summary>
		/// Snapshots in playback order; index 0 is shown instantly and later ones one per timer
		/// tick.
		/// </summary>
		private readonly List<DisplayData> data = new List<DisplayData>();
		/// <summary>
		/// Set once the last snapshot has been shown, so re-enabling the panel skips playback;
		/// QuestUpdate resets it.
		/// </summary>
		private bool animationComplete;
		private bool allQuestsComplete;
		private bool showQuestUpdate;
		private System.IDisposable progressTimer;


		/// <summary>
		/// ratio is playerLevels / totalLevels, computed unclamped in GetQuestData.
		/// </summary>
		private struct DisplayData
		{
			public int questNumber;
			public int totalLevels;
			public int playerLevels;
			public string world;
			public string text;
			public float ratio;
		}

		public void HidePanel() {
			showState = false;
			this.gameObject.SetActive(false);
		}
		
		public void QuestUpdate(QuestManager quests) {
			animationComplete = false;

			if (fxWin != null) {
				fxWin.gameObject.SetActive(false);
				// Polls the particle count each frame and deactivates the effect once it has
				// stopped emitting and no particles remain, so DisplayUpdate can switch it on
				// again for the next highlight.
				fxWin.ObserveEveryValueChanged(ps => ps.particleCount)
					.TakeUntilDestroy(this)
					.Subscribe(particleCount => {
						if (particleCount == 0 && !fxWin.isEmitting) {
							fxWin.gameObject.SetActive(false);
						}
					});
			}
			rootComplete.SetActive(false);
			allQuestsComplete = quests.AllComplete;

			// Early out if we don't have an active quest (failsafe if quests aren't set up)
			if (quests.NextQuest == null) {
				return;
			}

			QuestManager.QuestInfo nextQuest = quests.GetQuestInfo(quests.NextQuest.id);
			AppManager app = AppManager.Instance;
			showQuestUpdate = app.GetParameter("QuestUpdate", false);
			if (showQuestUpdate && quests.PrevQuestInfo != null) {
				QuestManager.QuestInfo prevQuest = quests.PrevQuestInfo;
				data.Add(GetQuestData(prevQuest));
				// When the quest has changed, a second snapshot with the count forced to full is
				// queued, so the bar visibly completes before moving on: for example 3/5, then
				// 5/5, then the next quest at 0/4.
				if (!quests.PrevQuestInfo.data.id.Equals(quests.NextQuest.id)) {
					// Add extra item to fill the bar
					prevQuest.playerCount = prevQuest.levelCount;
					data.Add(GetQuestData(prevQuest));
				}
			}
			data.Add(GetQuestData(nextQuest));
		}

		private void DisplayUpdate(DisplayData displayData, bool animate, bool atEndQuest, bool canHighlight) {
			// Clamps the counter and fill, so 7 of 5 levels shows 5/5 with a full bar.
			int levelsDone = Mathf.Min(displayData.playerLevels, displayData.totalLevels);
			float fill = (float)levelsDone / displayData.totalLevels;

			if (labelNextUnlock != null) {
				labelNextUnlock.text = displayData.text;
			}

			if (labelAreaName != null) {
				labelAreaName.text = displayData.world;
			}

			if (labelProgressCounter != null) {
				labelProgressCounter.text = string.Format("{0}/{1}", levelsDone, displayData.totalLevels);
			}
			if (labelMissionCount != null) {
				string s = displayData.questNumber.ToString();
				// Highlights only when the number text actually changes, the caller allows it and
				// the QuestUpdate parameter is set; the first snapshot passes false, so it sets
				// the number silently.
				bool showHighlight = !s.Equals(labelMissionCount.text);
				showHighlight &= canHighlight && showQuestUpdate;
					
				labelMissionCount.text = s;
				if (showHighlight) {
					MasterAudio.PlaySound(sfxLevelUp);
					if (fxWin != null) {
						fxWin.gameObject.SetActive(true);
					}
				}
			}

			// Without animation the fill and the complete view apply at once. With animation the
			// fill tweens over fillTime and, at the end, waits hideTime before swapping to the
			// complete view.
			if (!animate) {
				if (labelMissionCount != null) {
					labelMissionCount.text = displayData.questNumber.ToString();
				}
				imageProgress.fillAmount = fill;
				if (atEndQuest) {
					ShowQuestsComplete();
				}
			} else {
				// Quick up and down scale, make it more obvious the UI is being updates
				if (labelNextUnlock != null) {
					labelNextUnlock.rectTransform.DOPunchScale(alertScale, alertTime, 10, 1f);
				}
				var seq = DOTween.Sequence();
				seq.Append(DOTween.To(() => imageProgress.fillAmount, (float p) => imageProgress.fillAmount = p, fill, fillTime));
				if (atEndQuest) {
					seq.AppendInterval(hideTime).AppendCallback(ShowQuestsComplete);
				}
				seq.Play();
			}
		}
		
		/// <summary>
		/// Returns false when animations are off or there is no RectTransform. Otherwise it starts
		/// a slide to y 400 on hide, or from y 400 on show, and returns true.
		/// </summary>
		protected override bool AnimatePanel(bool show) {
			if (!animationSettings.Animate) {
				return false;
			}
			RectTransform rTran = GetComponent<RectTransform>();
			if (rTran == null) {
				return false;
			}
			if (!show) {
				rTran.DOAnchorPosY(400f, animationSettings.TransitionTime).SetEase(Ease.InBack).Play();
			} else {
				rTran.DOAnchorPosY(400f, animationSettings.TransitionTime).From().SetEase(Ease.OutBack).Play();
			}
			return true;
		}

		/// <summary>
		/// Plays the slide-in regardless of animationSettings, with a fixed one-second duration.
		/// </summary>
		public void IntroAnimation() {
			RectTransform rTran = GetComponent<RectTransform>();
			if (rTran == null) {
				return;
			}

			rTran.DOAnchorPosY(400f, 1f).From().SetEase(Ease.OutBack).Play();
		}

		protected override void OnEnable() {
			if (animationComplete) {
				return;
			}

			// Early out if no quest information
			if (data.Count < 1) {
				if (allQuestsComplete) {
					ShowQuestsComplete();
				} else {
					ShowPanel(false);
				}
				return;
			}

			// The first snapshot counts as the end state only when it is the sole entry and all
			// quests are complete.
			DisplayUpdate(data[0], false, allQuestsComplete && data.Count == 1, false);
			animationSettings.Animate = true;

			// Other update data has been provided
			// Go through the other information slowly if present
			if (data.Count == 1) {
				return;
			}

			// Disposes any earlier timer so two playbacks never step through the same list.
			if (progressTimer != null) {
				progressTimer.Dispose();
			}
			// Interval emits 0, 1, 2 and so on; tick idx shows entry idx+1. With three entries,
			// ticks 0 and 1 show entries 1 and 2, and tick 2 fails TakeWhile and ends the
			// sequence.
			progressTimer = Observable
				.Interval(System.TimeSpan.FromMilliseconds(textDisplayTime * 1000f))
				.TakeUntilDestroy(this)
				.TakeWhile(idx => idx < data.Count - 1)
				.Subscribe(idx => {
					int curIdx = System.Convert.ToInt32(idx) + 1;
					// Only increases are tweened; a drop such as 1.0 to 0.0 for a new quest jumps
					// straight to the new value.
					bool doAnimate = data[curIdx].ratio > imageProgress.fillAmount;
					bool atEnd = allQuestsComplete ? (curIdx == data.Count-1): false;
					DisplayUpdate(data[curIdx], doAnimate, atEnd, true);
					if (curIdx == data.Count - 1) {
						animationComplete = true;
					}
				});
		}

		private void ShowQuestsComplete() {
			rootComplete.SetActive(true);
			rootInProgress.SetActive(false);
		}

		/// <summary>
		/// The description is used as a text key, falling back to the unlockId text when it is
		/// empty or resolves to empty. Placeholders are then filled; {levels_count} is the
		/// remaining levels, so 5 levels with 3 done gives 2.
		/// </summary>
		private DisplayData GetQuestData(QuestManager.QuestInfo info) {
			string text = info.data.description;

			if (!string.IsNullOrEmpty(text)) {
				text = TextSource.Instance.GetText(text, "");
			}
			if (string.IsNullOrEmpty(text)) {
				text = TextSource.Instance.GetText(unlockId, "");
			}

			string unlockKey = string.Format("Mission_{0}", info.data.id);
			string worldKey = string.Format("Location_{0}", info.worldId);
			
			string unlockName = TextSource.Instance.GetText(unlockKey, info.data.id);
			string worldName = TextSource.Instance.GetText(worldKey, info.worldId);

			text = text.Replace("{unlock}", unlockName)
				.Replace("{world}", worldName)
				.Replace("{current}", info.playerCount.ToString())
				.Replace("{levels}", info.levelCount.ToString())
				.Replace("{levels_count}", (info.levelCount - info.playerCount).ToString())
				.Replace("{quest_number}", info.questNumber.ToString());
			
			text = TextSource.ParseLocalize(text);

			float progRatio = (float)info.playerCount / info.levelCount;
			return new DisplayData{
				text = text,
				world = worldName,
				ratio = progRatio,
				playerLevels = info.playerCount,
				totalLevels = info.levelCount,
				questNumber = info.questNumber
			};
		}
	}
}
