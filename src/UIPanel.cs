using System;
using UnityEngine;
using UniRx;
using DG.Tweening;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// Base of the UI panels: shown or hidden through ShowPanel, set up once when first enabled, with an
    /// optional fade of its CanvasGroup.
    /// </summary>
    public class UIPanel : MonoBehaviour
    {
        [Serializable]
        public class AnimationSettings
        {
            public bool Animate;
            public float TransitionTime = 0.25f;
        }

        [SerializeField]
        protected AnimationSettings animationSettings = new AnimationSettings();
        [SerializeField]
        protected bool showState;

        private bool isSetup;

        public bool IsShowing
        {
            get
            {
                return showState;
            }
        }

        protected virtual void Setup()
        {
        }

        protected virtual void OnEnable()
        {
            if (isSetup)
            {
                return;
            }
            isSetup = true;
            Setup();
        }

        protected virtual void OnDisable()
        {
        }

        public virtual void Focus(bool isFocused)
        {
        }

        public virtual void ShowPanel(bool show)
        {
            showState = show;
            if (show)
            {
                gameObject.SetActive(true);
            }
            Focus(show);

            if (!AnimatePanel(show))
            {
                if (!show)
                {
                    gameObject.SetActive(false);
                }
            }
            else if (!show)
            {
                // The panel is switched off once its hide animation has played.
                Observable.Timer(TimeSpan.FromSeconds(animationSettings.TransitionTime))
                    .TakeUntilDestroy(this)
                    .Subscribe(_ =>
                    {
                        if (!showState)
                        {
                            gameObject.SetActive(false);
                        }
                    });
            }
        }

        /// <summary>
        /// Returns true when the change is animated here; the default fades the panel's CanvasGroup.
        /// </summary>
        protected virtual bool AnimatePanel(bool show)
        {
            var group = GetComponent<CanvasGroup>();
            if (!animationSettings.Animate || group == null)
            {
                return false;
            }

            if (show)
            {
                group.alpha = 0f;
            }
            DOTween.To(() => group.alpha, a => group.alpha = a, show ? 1f : 0f, animationSettings.TransitionTime);
            return true;
        }
    }
}
