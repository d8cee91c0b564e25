using TMPro;
using UniRx;
using UnityEngine;
using UnityToolbag.TextSource;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// Settings button that turns the reminder notifications on and off; the saved setting follows.
    /// </summary>
    public class UINotificationSwitch : MonoBehaviour
    {
        [SerializeField]
        protected TextMeshProUGUI labelState;
        [TextSourceId]
        [SerializeField]
        protected string textOn;
        [TextSourceId]
        [SerializeField]
        protected string textOff;

        void Start()
        {
            AppManager.Instance.PlayerData.notifications.TakeUntilDestroy(this).Subscribe(on =>
            {
                labelState.text = TextSource.Instance.GetText(on ? textOn : textOff, string.Empty);
            });
        }

        public void ButtonSwitch()
        {
            var app = AppManager.Instance;
            app.PlayerData.notifications.Value = !app.PlayerData.notifications.Value;
            app.DataSave();
        }
    }
}
