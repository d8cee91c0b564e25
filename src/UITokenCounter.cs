/*
 * Shows the player's continue token count in a label, with a static Instance that Setup sets and
 * OnDestroy clears. Start follows later count changes until this object is destroyed, while
 * OnEnable writes the current value so a re-shown counter is not stale.
 */
using TMPro;
using UniRx;
using UnityEngine;

namespace Brinonor.OilHunt2
{
    public class UITokenCounter : MonoBehaviour
    {
        public static UITokenCounter Instance { get; protected set; }

        [SerializeField]
        protected TextMeshProUGUI labelCount;

        public void Setup()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            Instance = null;
        }

        void Start()
        {
            // Without an AppManager, the label keeps its authored text and never updates.
            if (AppManager.Instance != null)
            {
                AppManager.Instance.PlayerData.continueTokenCount
                    .TakeUntilDestroy(this)
                    .Subscribe(HandleCountUpdate);
            }
        }

        void OnEnable()
        {
            if (AppManager.Instance != null)
            {
                HandleCountUpdate(AppManager.Instance.PlayerData.continueTokenCount.Value);
            }
        }

        void HandleCountUpdate(int tokenCount)
        {
            if (labelCount != null)
            {
                labelCount.text = tokenCount.ToString();
            }
        }

        /// <summary>
        /// Show or hide the counter.
        /// </summary>
        public void Show(bool show)
        {
            // Re-enabling runs OnEnable, which refreshes the label.
            gameObject.SetActive(show);
        }
    }
}
