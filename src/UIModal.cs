/*
 * ShowModal stores a single callback and picks either the OK button or the yes/no pair.
 * ButtonConfirm and ButtonCancel both go through Close, which hides the panel and then reports
 * true or false.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// Message box of the AppManager: a notice with one OK button, or a yes/no question.
    /// </summary>
    public class UIModal : UIPanel
    {
        [SerializeField]
        protected TextMeshProUGUI labelMessage;
        [SerializeField]
        protected GameObject buttonOk;
        [SerializeField]
        protected GameObject buttonYes;
        [SerializeField]
        protected GameObject buttonNo;

        private Action<bool> onResult;

        public void ShowModal(string text, Action<bool> onResult, bool notice)
        {
            this.onResult = onResult;
            labelMessage.text = text;
            buttonOk.SetActive(notice);
            buttonYes.SetActive(!notice);
            buttonNo.SetActive(!notice);
            ShowPanel(true);
        }

        public void ButtonConfirm()
        {
            Close(true);
        }

        public void ButtonCancel()
        {
            Close(false);
        }

        private void Close(bool result)
        {
            // The callback is cleared before it runs, so a second press gives no second result,
            // and a callback that opens a new modal keeps the new callback.
            var callback = onResult;
            onResult = null;
            ShowPanel(false);
            if (callback != null)
            {
                callback(result);
            }
        }
    }
}
