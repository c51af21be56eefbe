// Stand-in for Plugin.FirebasePushNotification's IFirebasePushNotification: the push members the app calls.
using System;

namespace Plugin.FirebasePushNotification.Abstractions
{
    public interface IFirebasePushNotification
    {
        string Token { get; }

        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;

        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;

        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        void RegisterForPushNotifications();

        void UnregisterForPushNotifications();
    }
}
