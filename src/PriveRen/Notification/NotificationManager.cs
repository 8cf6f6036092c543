using System;
using UnityEngine;


namespace PriveRen.Notification
{
    public static class NotificationManager
    {
        //.........................................................
        public static void Push(string title, string message, TimeSpan delay)
        {
            #if UNITY_ANDROID
            Android.AndroidNotification.Push(title, message, delay);
            #endif
        }

        //.........................................................
        public static void Clear()
        {
            #if UNITY_ANDROID
            Android.AndroidNotification.Clear();
            #endif
        }

    }
}
