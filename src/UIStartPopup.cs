using DarkTonic.MasterAudio;
using DG.Tweening;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.UI;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// Popup menu on the start screen that expands and collapses its sub buttons.
    /// </summary>
    public class UIStartPopup : MonoBehaviour
    {
        [SerializeField]
        protected CanvasGroup[] subButtons;
        [SerializeField]
        protected RectTransform buttonRoot;
        [SerializeField]
        protected RectTransform graphicOpen;
        [SerializeField]
        protected GameObject btnAchievement;
        [SerializeField]
        protected VerticalLayoutUpwards layout;
        [SerializeField]
        protected float spacingCollapsed;
        [SerializeField]
        protected float spacingOpened;
        [SerializeField]
        protected float animTime;
        [SerializeField]
        protected Ease easingOpen;
        [SerializeField]
        protected Ease easingClose;

        #region member variables
        bool isOpen = false;
        #endregion

        /// <summary>
        /// Holds the running expand/collapse tween; while it is non-null, OpenMenu ignores new
        /// requests, so a toggle during the animation is dropped.
        /// </summary>
        Sequence openAnim;

        void Start()
        {
            // Initialize some settings to apply an animation later.
            layout.spacing = spacingCollapsed;
            foreach (var t in subButtons)
            {
                t.alpha = 0;
                t.interactable = false;
            }
            // Applies the collapsed spacing at once so the first frame is not drawn with the
            // inspector spacing.
            LayoutRebuilder.ForceRebuildLayoutImmediate(buttonRoot);

            // Subscribe events
            EasyTouch.On_TouchStart += HandleTouch;
            // UI touch-ups are handled too, since a tap on a UI element may not raise
            // On_TouchStart.
            EasyTouch.On_UIElementTouchUp += HandleTouch;
        }

        void OnDestroy()
        {
            // Both handlers are static events, so leaving them subscribed would keep calling into
            // a destroyed popup.
            EasyTouch.On_TouchStart -= HandleTouch;
            EasyTouch.On_UIElementTouchUp -= HandleTouch;
        }

        /// <summary>
        /// Handles all touch events.
        /// </summary>
        /// <param name="gesture">Gesture.</param>
        void HandleTouch(Gesture gesture)
        {
            // Every touch, including a tap on one of the sub buttons, closes an open menu; a
            // closed menu ignores touches.
            if (!isOpen)
            {
                return;
            }

            OpenMenu(false);
        }

        /// <summary>
        /// Toggle open/close menu.
        /// </summary>
        public void OpenMenuToggle()
        {
            // Invert open state.
            OpenMenu(!isOpen);

            // Play SE
            MasterAudio.PlaySound("UI_Button");
        }

        /// <summary>
        /// Open or close menu.
        /// </summary>
        /// <param name="open">true=open false=close.</param>
        public void OpenMenu(bool open)
        {
            // Rejects calls mid-animation and calls that ask for the state already in effect, so
            // the sequence never restarts or runs backwards.
            if (openAnim != null || open == isOpen)
            {
                return;
            }

            var targetSpacing = open ? spacingOpened : spacingCollapsed;

            // Make an animation series that expands/collapses buttons.
            openAnim = DOTween.Sequence()
                .Append(DOTween
                    .To(
                        () => layout.spacing,
                        (spacing) => layout.spacing = spacing,
                        targetSpacing,
                        animTime
                    )
                    .SetEase(open ? easingOpen : easingClose)   // Apply separate easings for open/close.
                );

            // Start animation.
            openAnim.OnStart(() =>
            {
                // Flip the open graphic to match the menu state.
                graphicOpen.localScale = new Vector3(1.0f, open ? -1 : 1, 1.0f);

                // Show the sub buttons.
                foreach (var t in subButtons)
                {
                    t.alpha = 1.0f;
                    // Buttons stay visible but untouchable for the whole tween, in both
                    // directions; only the completion step decides their final state.
                    t.interactable = false;
                }
            }).OnComplete(() =>
            {
                // Cleared first so the menu accepts the next open/close request once this tween
                // ends.
                openAnim = null;

                // Hide or show the sub buttons completely.
                foreach (var t in subButtons)
                {
                    t.alpha = open ? 1.0f : 0f;
                    t.interactable = open;
                }
            }).Play();

            // Save current state.
            isOpen = open;
        }
    }
}
