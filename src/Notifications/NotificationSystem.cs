using UnityEngine;
using UniRx;
using UnityToolbag;
using UnityToolbag.TextSource;

namespace Brinonor.OilHunt2.Notifications {
	public class NotificationSystem : MonoBehaviour {
		
		protected const int notifId = 2;

		[SerializeField]
		protected bool test;
		[SerializeField]
		protected float hours = 24f;
		
		[TextSourceId]
		[SerializeField]
		protected string title;

		[TextSourceId]
		[SerializeField]
		protected string messageGeneric;

		[TextSourceId]
		[Reorderable]
		[SerializeField]
		protected string[] messages;

		[SerializeField]
		protected int notifyFromLevel = 2;

		bool isInitialized;
		private System.DateTime scheduledTime;
		
		private bool CanNotifyPlayer (AppManager appMgr) {
			if (appMgr == null) {
				return false;
			}
			
			if (test) {
				return true;
			}
			
			if (appMgr.PlayerData.levelsWon.Value < notifyFromLevel) {
				return false;
			}
			
			if (!appMgr.PlayerData.notifications.Value) {
				return false;
			}
			
			return true;
		}

		private bool InitializeSystem (AppManager appMgr) {
			if (isInitialized || Application.isEditor) {
				return false;
			}

			isInitialized = false;

			if (!CanNotifyPlayer (appMgr)) {
				return false;
			}
#if !UNITY_EDITOR
			
			var notifications = UTNotifications.Manager.Instance;
			if (notifications == null) {
				return false;
			}

			notifications.Initialize (false, 0, false);
			notifications.SetBadge (0);
			notifications.SetNotificationsEnabled (true);
			notifications.SetPushNotificationsEnabled (false);
			notifications.CancelAllNotifications ();

			Debug.LogFormat ("Notification System Initialized: {0}",
				notifications.NotificationsEnabled());

#endif
			
			isInitialized = true;
			return true;
		}

		public void Setup(AppManager app) {
			app.PlayerData.notifications.TakeUntilDestroy (app).Subscribe (HandleNotificationChange);

			scheduledTime = System.DateTime.Now + GetInterval ();
			InitializeSystem (app);
		}

		private void HandleNotificationChange(bool doNotifications) {
			if (doNotifications) {
				NotificationUpdate ();
			} else {
				CancelNotifications ();
			}
		}

		private void CancelNotifications () {
			if (Application.isEditor || !isInitialized) {
				return;
			}
			
			Debug.Log ("Notifications disabled and cancelled");
			
			var notifications = UTNotifications.Manager.Instance;
			if (notifications != null) {
				notifications.CancelNotification (notifId);
				notifications.SetBadge (0);
				notifications.SetNotificationsEnabled (false);
			}
		}
		
		public void SetBadge (int number) {
			if (!isInitialized) {
				return;
			}

			AppManager appMgr = AppManager.Instance;
			if (!CanNotifyPlayer (appMgr)) {
				return;
			}

			var notifications = UTNotifications.Manager.Instance;
			if (notifications != null) {
				notifications.SetBadge (number);
			}
		}
	
		public void NotificationUpdate() {
			var notifications = UTNotifications.Manager.Instance;
			if(notifications == null) {
				Debug.LogError ("UTNotifications not found");
				return;
			}
			Debug.Log ("Setting up notifications");
			
			AppManager appMgr = AppManager.Instance;
			if (!CanNotifyPlayer (appMgr)) {
				return;
			}
			
			var nextQuest = appMgr.Quests.NextQuest;
			if (nextQuest == null) {
				CancelNotifications ();
				return;
			} 
			
			if (!isInitialized && !InitializeSystem(appMgr)) {
				return;
			}
			
			var timeSpan = GetInterval ();
			if (scheduledTime <= System.DateTime.Now) {
				scheduledTime = System.DateTime.Now + timeSpan;
			}

			int index = Random.Range (0, messages.Length);
			string message = messages [index];
			
			message = TextSource.Instance.GetText (message, string.Empty);

			var questInfo = appMgr.Quests.GetQuestInfo (appMgr.Quests.NextQuest.id);
			var unlockId = string.Format ("Mission_{0}", questInfo.data.id);
			var worldId = string.Format ("Location_{0}", questInfo.worldId);
			var unlockText = TextSource.Instance.GetText (unlockId, questInfo.data.id);
			var worldText = TextSource.Instance.GetText(worldId, questInfo.worldId);

			message = message
				.Replace ("{unlock}", unlockText)
				.Replace ("{world}", worldText)
				.Replace ("{current}", questInfo.playerCount.ToString ())
				.Replace ("{levels}", questInfo.levelCount.ToString ())
				.Replace ("{levels_count}", (questInfo.levelCount - questInfo.playerCount).ToString ())
				.Replace ("{quest_number}", questInfo.questNumber.ToString ());

			message = TextSource.ParseLocalize (message);
			var localTitle = TextSource.Instance.GetText (title, title);

			notifications.SetNotificationsEnabled (true);
			notifications.CancelNotification (notifId);

			int interval = (int)timeSpan.TotalSeconds;
			notifications.ScheduleNotificationRepeating (
				scheduledTime,
				interval,
				localTitle, 
				message, 
				notifId,
				null,
				null,
				1);

			Debug.LogFormat ("Updating notification - time now: {3}, time: {1}, interval: {2}, message: {0}", 
				message, scheduledTime, interval, System.DateTime.Now);
		}

		private System.TimeSpan GetInterval() {
			if (test) {
				return System.TimeSpan.FromMinutes (2d);
			}

			return System.TimeSpan.FromHours (hours);
		}
    }
}
