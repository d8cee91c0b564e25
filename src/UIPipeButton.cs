/*
 * Setting Attention to a new value kills any running pulse and resets the scale before it starts
 * another, so turning attention on and off never stacks tweens. Show records visibility in
 * isShowing and switches the GameObject on or off.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// One drill button of UICaveRun; it pulses while it asks for attention.
    /// </summary>
    public class UIPipeButton : MonoBehaviour
    {
        [SerializeField]
        protected Button button;
        [SerializeField]
        protected float attentionScale = 1.2f;
        [SerializeField]
        protected float attentionTime = 0.4f;

        public bool isShowing;

        private Tween attentionTween;
        private bool attention;

        public UICaveRun CaveRunUI { get; set; }

        public Button Button
        {
            get
            {
                return button;
            }
        }

        public bool Attention
        {
            get
            {
                return attention;
            }
            set
            {
                // Setting the same value again returns early, so a running pulse is not restarted.
                if (attention == value)
                {
                    return;
                }
                attention = value;
                if (attentionTween != null)
                {
                    attentionTween.Kill();
                    attentionTween = null;
                }
                transform.localScale = Vector3.one;
                if (attention)
                {
                    // Loops -1 repeats without end, scaling out to attentionScale and back; only
                    // setting Attention to false stops it.
                    attentionTween = transform.DOScale(Vector3.one * attentionScale, attentionTime)
                        .SetLoops(-1, LoopType.Yoyo);
                }
            }
        }

        public void Show(bool show)
        {
            isShowing = show;
            gameObject.SetActive(show);
        }
    }
}
