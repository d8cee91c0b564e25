using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;
using UnityToolbag.TextSource;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// Loading panel of the start menu: the world and level about to be played and the load progress.
    /// The new scene is let in once loaded and shown for at least the loading screen time.
    /// </summary>
    public class UILevelProgress : UIPanel
    {
        [SerializeField]
        protected TextMeshProUGUI labelWorld;
        [SerializeField]
        protected TextMeshProUGUI labelLevel;
        [SerializeField]
        protected Image imageProgress;

        public void ShowLoader(OverworldSettings settings, AsyncOperation loader)
        {
            int level = AppManager.Instance.PlayerData.levelsWon.Value;
            int startLevel;
            var world = settings.GetWorldDataForLevel(level, out startLevel);

            labelWorld.text = TextSource.Instance.GetText(world.previewText, world.id);
            labelLevel.text = string.Format("{0}/{1}", Mathf.Min(level - startLevel + 1, world.levels.Count), world.levels.Count);
            imageProgress.fillAmount = 0f;
            ShowPanel(true);

            loader.allowSceneActivation = false;
            float shownTime = 0f;
            float minimumTime = settings.animation.loadScreenMinimumTime;
            Observable.EveryUpdate()
                .TakeUntilDestroy(this)
                .TakeWhile(_ => !loader.allowSceneActivation)
                .Subscribe(_ =>
                {
                    shownTime += Time.deltaTime;
                    imageProgress.fillAmount = loader.progress / 0.9f;
                    loader.allowSceneActivation = loader.progress >= 0.9f && shownTime >= minimumTime;
                });
        }
    }
}
