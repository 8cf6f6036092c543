/*
 * Schedules local Android notifications through the Prime31 Etcetera plugin and keeps the returned
 * ids in GamePrefs under one key, so that Clear can cancel them later, even in a later session.
 * Push appends an id after each successful schedule. Clear cancels every stored id, deletes the
 * key and then asks the plugin to cancel all notifications.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PriveRen.Notification.Android
{
    public static class AndroidNotification
    {
        static List<int> s_notices = null;

        //.........................................................
        private const string PrefsKey = "android_notification_ids";


        //.........................................................
        public static void Push(string title, string message, TimeSpan delay)
        {

            // The delay is passed as whole seconds, and the cast drops any fraction, so 1.9
            // seconds becomes 1.
            Prime31.AndroidNotificationConfiguration notification =
                new Prime31.AndroidNotificationConfiguration((long)delay.TotalSeconds, title, message, message);
            
            var uid = Prime31.EtceteraAndroid.scheduleNotification(notification);
            // A returned id of -1 is treated as failure, and nothing is stored.
            if (uid == -1)
                return;

            s_notices = GamePrefs.GetObject<List<int>>(PrefsKey);
            s_notices.Add(uid);
            GamePrefs.SetObject(PrefsKey, s_notices);

        }
        

        //.........................................................
        public static void Clear()
        {
            s_notices = GamePrefs.GetObject<List<int>>(PrefsKey);
            if (s_notices.Count > 0)
            {
                for (int i = 0; i < s_notices.Count; i++)
                {
                    Prime31.EtceteraAndroid.cancelNotification(s_notices[i]);
                }
                GamePrefs.DeleteKey(PrefsKey);
            }

            Prime31.EtceteraAndroid.cancelAllNotifications();
        }
    }
}
