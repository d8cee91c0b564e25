/*
 * Two coroutine chains drive the tutorial, and each starts only while AppManager reports
 * InTutorial and its serialized reference is set. HandleMenu is subscribed in Awake to
 * StartMenu.OnInitialize and runs Dialogue, which waits on the lineRead flag that
 * ButtonDialogueNext sets. Start runs Steps, which yields to Step once per stage with a predicate
 * polled every frame. Both chains end with this object through TakeUntilDestroy, SlowTime runs
 * alongside Steps at two points, and Steps clears InTutorial after its last stage.
 */
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityToolbag.TextSource;

namespace Brinonor.OilHunt2.Tutorial
{
    /// <summary>
    /// Runs the tutorial that AppManager.StartTutorial begins: on the start menu the dialogue lines
    /// pointing at the Play button, with the menu's buttons held back until they are read; in the
    /// tutorial level each step in the notification, marked complete when the player has done it.
    /// </summary>
    public class TutorialFlow : MonoBehaviour
    {
        [SerializeField]
        protected UIDialogue dialogue;
        [SerializeField]
        protected UITutorialNotification notification;
        [SerializeField]
        protected TextMeshProUGUI labelNext;

        /// <summary>
        /// Read in Awake, so it is already set if StartMenu.OnInitialize calls HandleMenu before
        /// this object's Start.
        /// </summary>
        private TutorialSettings settings;
        /// <summary>
        /// Shared by Dialogue and ButtonDialogueNext: it is cleared before each line is shown, so a
        /// press only advances the line on screen at that moment.
        /// </summary>
        private bool lineRead;

        void Awake()
        {
            settings = TutorialSettings.Instance;
            // Removed again in OnDestroy, so the static event does not go on calling a destroyed
            // flow on later menus.
            StartMenu.OnInitialize += HandleMenu;
        }

        void OnDestroy()
        {
            StartMenu.OnInitialize -= HandleMenu;
        }

        void HandleMenu(StartMenu menu)
        {
            // Without a dialogue, or outside the tutorial, the menu keeps its normal button
            // behaviour.
            if (dialogue == null || !AppManager.Instance.InTutorial)
            {
                return;
            }

            // Stops the menu from showing its buttons itself while the lines play; Dialogue
            // restores both settings after the last line.
            menu.UI.IgnoreShowButton = true;
            menu.UI.ButtonRoot.SetActive(false);
            Observable.FromCoroutine(() => Dialogue(menu)).TakeUntilDestroy(this).Subscribe();
        }

        IEnumerator Dialogue(StartMenu menu)
        {
            var play = menu.UI.BtnPlay.transform.position;
            // Divides the button position by the screen size to get a 0 to 1 point: x 540 on a
            // screen 1080 wide gives 0.5.
            var pointAt = new Vector2(play.x / Screen.width, play.y / Screen.height);
            dialogue.ShowPanel(true);
            foreach (var line in settings.dialogue)
            {
                lineRead = false;
                dialogue.SetDialogue(TextSource.Instance.GetText(line, line), pointAt);
                // Polled once per frame with no time limit, so the panel stays until the Next
                // button is pressed.
                while (!lineRead)
                {
                    yield return null;
                }
            }

            // With an empty dialogue list, the panel is hidden and the buttons return in the same
            // frame the panel was shown.
            dialogue.ShowPanel(false);
            menu.UI.IgnoreShowButton = false;
            menu.UI.ButtonRoot.SetActive(true);
            menu.UI.ShowButtons();
        }

        public void ButtonDialogueNext()
        {
            lineRead = true;
        }

        void Start()
        {
            if (notification == null || !AppManager.Instance.InTutorial)
            {
                return;
            }

            labelNext.text = TextSource.Instance.GetText(settings.text.nextButtonText, string.Empty);
            Observable.FromCoroutine(Steps).TakeUntilDestroy(this).Subscribe();
        }

        IEnumerator Steps()
        {
            // The game manager builds the level and the player in its Start.
            yield return null;
            // The steps use GameManagerV2 members, and the cast throws for any other game manager.
            var game = (GameManagerV2)GameManagerBase.Instance;
            var player = game.Player.transform;
            var text = settings.text;

            // Each movement step measures from where the player stands when it starts. With
            // tapMoveMinDistance 2 and the player at x 5, the forward step completes at x 7 or
            // more; if the player is then at 7.5, the backward step needs x 5.5 or less.
            float start = player.position.x;
            yield return Step(text.moveForward, () => player.position.x >= start + settings.tapMoveMinDistance, text.initialMove);
            start = player.position.x;
            yield return Step(text.moveBackward, () => player.position.x <= start - settings.tapMoveMinDistance, text.initialMove);

            // Only the first cave is used, and a level with no caves makes this index throw.
            var cave = game.Caves[0];
            // Measured to the pipe spawn point rather than the player, and re-read on each call,
            // so the predicates see live positions.
            Func<float> caveDistance = () => Mathf.Abs(cave.transform.position.x - game.Player.PipeSpawn.position.x);
            yield return Step(text.findCave, () => caveDistance() <= settings.firstCaveBoundary);
            // Not awaited, so the next step is already shown while time runs slow.
            Observable.FromCoroutine(SlowTime).TakeUntilDestroy(this).Subscribe();
            // Needs the game's current cave to be this cave and also the tighter caveBoundary
            // distance.
            yield return Step(text.overCave, () => game.OverCave == cave && caveDistance() <= settings.caveBoundary);
            yield return Step(text.pipeRelease, () => game.IsDrilling);

            // Waits with no new step shown until the spawner reports that it is spawning.
            while (!game.Spawner.Spawning)
            {
                yield return null;
            }
            Observable.FromCoroutine(SlowTime).TakeUntilDestroy(this).Subscribe();
            yield return Step(text.oilCatch, () => game.PlayerOilCollected.Value >= settings.catchMinAmount);
            start = player.position.x;
            // Absolute distance, so moving in either direction counts.
            yield return Step(text.catchContinue, () => Mathf.Abs(player.position.x - start) >= settings.catchMoveMinDistance);
            yield return Step(text.catchFill, () => game.EnergyRatio.Value >= 1f);

            // If the object is destroyed before this point, the flag stays set.
            AppManager.Instance.InTutorial = false;
        }

        /// <summary>
        /// Shows the step until it is done, then marks it complete; a step with a prompt shows the prompt,
        /// pulsing, when the player has not done it after tapNotifyWaitTime.
        /// </summary>
        IEnumerator Step(string textId, Func<bool> isDone, string promptId = null)
        {
            notification.ShowNotification(TextSource.Instance.GetText(textId, textId));
            // Counted in unscaled time, so SlowTime does not delay the prompt.
            float shown = 0f;
            Tween pulse = null;
            while (!isDone())
            {
                shown += Time.unscaledDeltaTime;
                // The pulse == null check makes the prompt appear at most once per step.
                if (promptId != null && pulse == null && shown >= settings.tapNotifyWaitTime)
                {
                    notification.ShowNotification(TextSource.Instance.GetText(promptId, promptId));
                    // Doubled because one yoyo loop is a single direction: 3 pulses need 6 loops,
                    // out and back three times.
                    pulse = notification.transform.DOScale(Vector3.one * settings.tapNotifyScaleUp, settings.tapNotifyScaleTime)
                        .SetEase(settings.tapNotifyEase)
                        .SetLoops(settings.tapNotifyLoops * 2, LoopType.Yoyo);
                }
                yield return null;
            }

            // Kill leaves the scale where the tween stopped, so the scale is snapped back to one.
            if (pulse != null)
            {
                pulse.Kill();
                notification.transform.localScale = Vector3.one;
            }
            notification.MarkComplete(true, settings.notifyTime);
            // WaitForSeconds runs on scaled time, so under a slowed timeScale this gap lasts
            // longer in real seconds.
            yield return new WaitForSeconds(settings.resetTime);
        }

        /// <summary>
        /// Slows the game for pauseTimeDuration real seconds where a step needs the player's attention.
        /// </summary>
        IEnumerator SlowTime()
        {
            Time.timeScale = settings.pauseTimeScale;
            // Scaled time runs at pauseTimeScale, so the wait is multiplied by it: a duration of 2
            // at scale 0.25 waits 0.5 scaled seconds, which is 2 real seconds.
            yield return new WaitForSeconds(settings.pauseTimeDuration * settings.pauseTimeScale);
            // Restores normal speed only if the game is not paused at that moment.
            if (!GameManagerBase.Instance.GamePaused.Value)
            {
                Time.timeScale = 1f;
            }
        }
    }
}
