using System;
using EasyMobile;
using UnityEngine;

/// <summary>
/// Local reminders: the daily gift and a daily come-back message, each at its time of day from
/// GameSettings, for the coming week. Scheduled again whenever the app pauses or quits.
/// </summary>
public static class LocalNotification
{
    private const int DaysAhead = 7;

    public static void SetupNotifications()
    {
        // Earlier reminders are dropped first, so each setup leaves one set pending.
        Notifications.CancelAllPendingLocalNotifications();

        if (!CustomPlayerPrefs.GetBool("show_notifications", true))
        {
            return;
        }

        var config = Singleton<GameManager>.Instance.Config;
        if (config == null || config.GameSettings == null)
        {
            return;
        }
        var settings = config.GameSettings;

        DateTime now = DateTime.Now;
        for (int day = 0; day < DaysAhead; day++)
        {
            DateTime date = DateTime.Today.AddDays(day);
            Schedule(now, date.AddHours(settings.DailyGiftMessageHour).AddMinutes(settings.DailyGiftMessageMinute),
                "Daily gift".Localized(), "Your daily gift is waiting for you!".Localized());
            Schedule(now, date.AddHours(settings.DailyMessageHour).AddMinutes(settings.DailyMessageMinute),
                "Zombies vs Humans".Localized(), "The zombies are back. Come and fight!".Localized());
        }
    }

    /// <summary>
    /// Android shows local notifications without asking, so this only reports them as enabled.
    /// </summary>
    public static bool EnableNotifications()
    {
        Debug.Log("Notifications enabled");
        return true;
    }

    /// <summary>
    /// A time already past today is skipped.
    /// </summary>
    private static void Schedule(DateTime now, DateTime time, string title, string body)
    {
        if (time <= now)
        {
            return;
        }

        var notification = new NotificationContent();
        notification.title = title;
        notification.body = body;
        Notifications.ScheduleLocalNotification(time - now, notification);
    }
}
