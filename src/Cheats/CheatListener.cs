/*
 * Opens a hidden debug panel when enough fingers touch different screen corners at once, and picks
 * which panel to show from the active scene's name. In the start menu it edits the saved count of
 * levels won, clamping and saving it through AppManager. In the game scene it binds a slider and
 * an input field both ways to the game's energy ratio, and writes edits back as oil collected. The
 * other public methods act on the save data or the running game, and CloseCheats hides both panels
 * when Start runs.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UniRx;

namespace Brinonor.OilHunt2.Cheats
{
    public class CheatListener : MonoBehaviour
    {
        /// <summary>
        /// targetRatio is read only in Start, so changing it later does not change the radius;
        /// requiredTouchs is read on every Update and sets how many distinct corners must be
        /// covered.
        /// </summary>
        [Header("Cheat setup")]
        [Range(0.1f, 0.5f)]
        public float targetRatio = 0.2f;
        [Range(2, 4)]
        public int requiredTouchs = 2;

        #region Start Cheats
        [Header("Start Cheats")]
        public GameObject rootStart;
        public TMP_InputField lvlInput;
        #endregion
        #region Game Cheats
        [Header("Game Cheats")]
        public GameObject rootGame;
        public Slider levelSlider;
        public InputField levelInput;
        #endregion

        /// <summary>
        /// The gesture: requiredTouchs fingers, each within touchRadius (targetRatio of the screen's
        /// shorter side) of a different screen corner.
        /// </summary>
        float touchRadius;
        /// <summary>
        /// Screen corners in pixel coordinates, ordered bottom-left, bottom-right, top-left,
        /// top-right, and built from the screen size at Start.
        /// </summary>
        Vector2[] comparePts;

        public void Start()
        {
            // On a 1920x1080 screen with targetRatio 0.2 the radius is 1080 * 0.2 = 216 pixels.
            touchRadius = Mathf.Min(Screen.width, Screen.height) * targetRatio;
            comparePts = new[] { Vector2.zero, new Vector2(Screen.width, 0f), new Vector2(0f, Screen.height), new Vector2(Screen.width, Screen.height) };
            CloseCheats();
        }

        void Update()
        {
            // A frame is checked only when enough fingers are down and at least one of them has
            // just begun. Holding the gesture therefore opens the panel once, not on every frame.
            if (Input.touchCount < requiredTouchs || !Input.touches.Any(t => t.phase == TouchPhase.Began))
            {
                return;
            }

            // Counts corners, not touches: a corner counts when any touch lies within the radius.
            // On 1920x1080, fingers at (100, 50) and (1850, 1000) are about 112 and 106 pixels
            // from their corners, both within 216, so two corners match.
            int corners = comparePts.Count(pt => Input.touches.Any(t => Vector2.Distance(pt, t.position) <= touchRadius));
            if (corners >= requiredTouchs)
            {
                OpenCheats();
            }
        }

        private void OpenCheats()
        {
            // Hides both roots first, so only the panel for the current scene ends up visible.
            CloseCheats();

            // Any other scene name leaves both panels hidden.
            switch (SceneManager.GetActiveScene().name)
            {
                case "StartMenu":
                    rootStart.SetActive(true);
                    // Puts the stored level count into the field as text, so AddPlayerLevel and
                    // SetPlayerLevel can parse and edit it.
                    lvlInput.text = AppManager.Instance.PlayerData.levelsWon.Value.ToString();
                    break;
                case "Game":
                    rootGame.SetActive(true);

                    var game = GameManagerBase.Instance;
                    if (game != null)
                    {
                        // Bind life display
                        if (levelSlider != null)
                        {
                            levelSlider.value = game.EnergyRatio.Value;

                            // Keeps the slider in step with the energy ratio.
                            // TakeUntilDestroy(game) ends the subscription when the game manager's
                            // object is destroyed.
                            game.EnergyRatio.ObserveEveryValueChanged(property => property.Value)
                                .TakeUntilDestroy(game)
                                .Subscribe(f => levelSlider.value = f);
                            // Slider moves are written back as oil collected, not as the ratio:
                            // with a goal of 200, a slider value of 0.25 sets PlayerOilCollected
                            // to 50. The write happens only when the current manager is a
                            // GameManagerV2.
                            levelSlider.OnValueChangedAsObservable()
                                .TakeUntilDestroy(game)
                                .Subscribe(amount => {
                                    var game2 = GameManagerBase.Instance as GameManagerV2;
                                    if (game2 != null)
                                    {
                                        game2.PlayerOilCollected.Value = amount * game2.LevelOilGoal;
                                    }
                                });
                        }
                        if (levelInput != null)
                        {
                            levelInput.text = game.EnergyRatio.Value.ToString();

                            game.EnergyRatio.ObserveEveryValueChanged(property => property.Value)
                                .TakeUntilDestroy(game)
                                .Subscribe(f => levelInput.text = f.ToString());
                            // Text that doesn't parse as a float, such as an empty field during
                            // typing, is ignored. A parsed value is treated as a ratio of the
                            // level's oil goal, so 1 means the full goal.
                            levelInput.OnValueChangedAsObservable()
                                .TakeUntilDestroy(game)
                                .Subscribe(s => {
                                    var game2 = GameManagerBase.Instance as GameManagerV2;
                                    if (game2 == null) return;

                                    float num;
                                    if (float.TryParse(s, out num))
                                    {
                                        game2.PlayerOilCollected.Value = num * game2.LevelOilGoal;
                                    }
                                });
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds to the number shown in the field, then saves it through SetPlayerLevel, which
        /// clamps it. With text 3 and add -5, the field briefly holds -2 and ends as 0. Text that
        /// isn't a number leaves everything unchanged.
        /// </summary>
        public void AddPlayerLevel(int add)
        {
            int val;
            if (int.TryParse(lvlInput.text, out val))
            {
                val += add;
                lvlInput.text = val.ToString();
                SetPlayerLevel();
            }
        }

        public void SetPlayerLevel()
        {
            var app = AppManager.Instance;
            if (app == null) return;

            int val;
            if (int.TryParse(lvlInput.text, out val))
            {
                // The value is clamped to 0..MaxLevelRequirement before it is stored; for example,
                // 99 with a maximum of 40 becomes 40. It is then saved at once and the clamped
                // number is written back to the field.
                val = Mathf.Clamp(val, 0, app.Quests.MaxLevelRequirement);

                app.PlayerData.levelsWon.Value = val;
                app.DataSave();

                lvlInput.text = val.ToString();
                if (StartMenu.Instance != null)
                {
                    // Refreshes the start menu's quest display so it matches the new level.
                    StartMenu.Instance.DisplayQuests();
                }
            }
        }

        public void ClearPersistentSave()
        {
            // Deletes only the persistent ES2 file. EasySaveAdapter keeps firstBoot, continue
            // tokens, button side and the sound, notification and force-touch settings there;
            // level, quest and oil flood progress are in the other file.
            ES2.Delete(Save.EasySaveAdapter.persistentFile);
        }

        public void DebugGameEnd(bool didLose)
        {
            var game = GameManagerBase.Instance;
            // Does nothing when no game manager instance exists.
            if (game == null) return;

            game.DebugEndGame(didLose);
        }

        public void CloseCheats()
        {
            rootStart.SetActive(false);
            rootGame.SetActive(false);
        }
    }
}
