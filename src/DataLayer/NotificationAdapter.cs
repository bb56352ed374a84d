/*
 * Keeps the home screen's banners in one list with the newest at index 0. A new unread message is
 * inserted at the front and starts NotifCenterComponent's arrival animation, and
 * RemoveLastNotification takes the front item away with its own removal animation.
 * RemoveUnreadMessage and ClearAllMissedCalls drop items from anywhere in the list without any
 * animation.
 */
using System.Collections.Generic;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.Screens.Components;

namespace RalreNor.DataLayer
{
    public class NotifItem
    {
        public enum NotifType
        {
            UnreadMessage,
            MissedCall,
        }

        public NotifType Type;
        public string Title;
        public Call CallObject;
        public SMSMessage MessageObject;

        public NotifItem(NotifType type, string title)
        {
            Type = type;
            Title = title;
        }
    }

    /// <summary>
    /// Banners of the home screen, the newest first.
    /// </summary>
    public class NotificationAdapter
    {
        public List<NotifItem> Notifications = new List<NotifItem>();

        public NotifItem GetLastNotification()
        {
            return Notifications.Count > 0 ? Notifications[0] : null;
        }

        public bool HasAnyNotification()
        {
            return Notifications.Count > 0;
        }

        public void RemoveLastNotification()
        {
            if (Notifications.Count == 0)
                return;

            NotifItem item = Notifications[0];
            Notifications.RemoveAt(0);
            NotifCenterComponent.RemoveLastNotifAnimation(item);
        }

        public void AddUnreadMessage(SMSMessage message)
        {
            // With no display name the number becomes the title, so a message from an unknown
            // sender still gets a banner title.
            string title = string.IsNullOrEmpty(message.DisplayName) ? message.ContactNumber : message.DisplayName;
            Notifications.Insert(0, new NotifItem(NotifItem.NotifType.UnreadMessage, title) { MessageObject = message });
            NotifCenterComponent.StartNewNotifAnimation();
        }

        public void RemoveUnreadMessage(string messageID)
        {
            // The type test comes first, so MessageObject is read only on message items. Every
            // banner with that message ID goes, not just the first one.
            Notifications.RemoveAll(n => n.Type == NotifItem.NotifType.UnreadMessage && n.MessageObject.MessageID == messageID);
        }

        public void ClearAllMissedCalls()
        {
            Notifications.RemoveAll(n => n.Type == NotifItem.NotifType.MissedCall);
        }
    }
}
