/*
 * Reads the come-back notifications from a file in the persistent data path into a list.
 * SetLocalNotifications schedules each one a number of hours from now, with its localized title
 * and text, and records the ids the platform returns in the SaveGame. ClearLocalNotifications
 * cancels those ids and then all local notifications.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

// 'Come Back' notifications: set on the platform while the game is left, cleared when the player is back.
// Which ones come from the server's notification config (one per line: hours after leaving;title;text).
public class NotificationService : ComponentSingleton<NotificationService>
{
    private class ComebackNotification
    {
        public int hours_;
        public string title_;
        public string text_;
    }

    private List<ComebackNotification> notifications_ = new List<ComebackNotification>();

    public void UpdateFromStorageDevice()
    {
        string data_path = Application.persistentDataPath + "/Notifications.cfg";
        // Without the file, the list read last stays as it is.
        if (!File.Exists(data_path))
            return;

        StaticDbg.__LOG("update notifications from storage");
        string[] lines = File.ReadAllLines(data_path);

        notifications_.Clear();
        for (int i = 0; i < lines.Length; ++i)
        {
            string[] values = lines[i].Split(new char[] { ';' });
            // Lines with fewer than three fields are skipped, and fields after the third are
            // ignored. A non-numeric first field makes Convert.ToInt32 throw, which ends the parse
            // with only the lines before it in the list.
            if (values.Length < 3)
                continue;

            ComebackNotification notification = new ComebackNotification();
            notification.hours_ = Convert.ToInt32(values[0]);
            // Title and text are keys, looked up through Localization.Get when scheduled.
            notification.title_ = values[1].Trim();
            notification.text_ = values[2].Trim();
            notifications_.Add(notification);
        }
    }

    public void SetLocalNotifications()
    {
        SaveGame save_game = SingletonManager.SaveGame;
        Platform platform = ComponentSingleton<Platform>.Instance;

        for (int i = 0; i < notifications_.Count; ++i)
        {
            // The base PlatformImpl answers -1, which is stored like any other id.
            int id = platform.SendLocalNotification(DateTime.Now.AddHours(notifications_[i].hours_),
                Localization.Get(notifications_[i].title_),
                Localization.Get(notifications_[i].text_));

            save_game.send_notifications_.Add(id);
        }
    }

    public void ClearLocalNotifications()
    {
        SaveGame save_game = SingletonManager.SaveGame;
        Platform platform = ComponentSingleton<Platform>.Instance;

        for (int i = 0; i < save_game.send_notifications_.Count; ++i)
        {
            platform.CancelLocalNotification(save_game.send_notifications_[i]);
        }
        save_game.send_notifications_.Clear();

        // Cancels every local notification after the recorded ones, so entries not recorded in the
        // save go too.
        platform.CancelAllLocalNotifications();
    }
}
