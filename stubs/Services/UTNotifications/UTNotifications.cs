// Plain stand-in for UTNotifications (device notifications): scheduled notifications are
// recorded and readable through NotificationsHost; cancelling removes them. Nothing is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
    public class Manager
    {
        static Manager instance;
        internal readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();
        internal bool initialized;
        internal bool enabled = true;

        static Manager()
        {
            EngineHost.ResetHook += () => instance = null;
        }

        public static Manager Instance => instance ?? (instance = new Manager());

        /// <summary>
        /// Arguments are ignored and true is always returned, whereas the real Manager reports a
        /// failed initialization.
        /// </summary>
        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            initialized = true;
            return true;
        }

        /// <summary>
        /// Empty body: no badge number is set, unlike the real library.
        /// </summary>
        public void SetBadge(int bandgeNumber)
        {
        }

        public void SetNotificationsEnabled(bool enabled)
        {
            this.enabled = enabled;
        }

        public bool NotificationsEnabled() => enabled;

        public void SetPushNotificationsEnabled(bool enable)
        {
        }

        public void CancelAllNotifications()
        {
            scheduled.Clear();
        }

        public void CancelNotification(int id)
        {
            scheduled.RemoveAll(n => n.Id == id);
        }

        /// <summary>
        /// Only id, interval, title and text are recorded, and nothing is posted to the device.
        /// </summary>
        public void ScheduleNotificationRepeating(DateTime triggerDateTime, int intervalSeconds, string title, string text,
            int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            if (!initialized || !enabled)
            {
                Debug.LogWarning("UTNotifications: not initialized or disabled, notification not scheduled");
                return;
            }
            CancelNotification(id);
            scheduled.Add(new ScheduledNotification(id, intervalSeconds, title, text));
        }
    }

    // A notification as recorded by the stand-in (not a type of the real library).
    public class ScheduledNotification
    {
        internal ScheduledNotification(int id, int intervalSeconds, string title, string text)
        {
            Id = id;
            IntervalSeconds = intervalSeconds;
            Title = title;
            Text = text;
        }

        public int Id { get; }
        public int IntervalSeconds { get; }
        public string Title { get; }
        public string Text { get; }
    }

    // Host/test side of the notifications stand-in (not part of the real library).
    public static class NotificationsHost
    {
        public static IReadOnlyList<ScheduledNotification> Scheduled => Manager.Instance.scheduled;
    }
}
