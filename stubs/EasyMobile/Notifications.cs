// Stand-in for EasyMobile's local notifications: scheduled ones are logged and kept in a list a test can read.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EasyMobile
{
    public class NotificationContent
    {
        public string title;
        public string body;
        public string categoryId;
    }

    /// <summary>A pending local notification (stand-in record).</summary>
    public class NotificationRequest
    {
        public string id;
        public DateTime deliveryTime;
        public NotificationContent content;
    }

    public static class Notifications
    {
        /// <summary>Stand-in state for tests: the notifications pending in this engine run, in scheduling order.</summary>
        public static IReadOnlyList<NotificationRequest> Pending => EasyMobileRuntime.Current.Scheduled;

        public static string ScheduleLocalNotification(TimeSpan delay, NotificationContent content)
        {
            var request = new NotificationRequest { id = Guid.NewGuid().ToString("N"), deliveryTime = DateTime.Now + delay, content = content };
            EasyMobileRuntime.Current.Scheduled.Add(request);
            Debug.Log($"Notifications: scheduled \"{content?.title}\" / \"{content?.body}\" in {delay}");
            return request.id;
        }

        public static void CancelAllPendingLocalNotifications()
        {
            Debug.Log("Notifications: cancel all pending");
            EasyMobileRuntime.Current.Scheduled.Clear();
        }
    }
}
