// Stand-in for Plugin.FirebasePushNotification's push service: a token (MIRIRO_PUSH_TOKEN, else made once and kept) and notifications raised by a call.
using System;
using System.Collections.Generic;
using System.IO;
using MiriRo.Stubs;
using Plugin.FirebasePushNotification.Abstractions;

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static FirebasePushNotificationManager Current { get; } = new FirebasePushNotificationManager();
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        private static string TokenFile => Path.Combine(DataFolder.Path, "push-token.txt");

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;

        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;

        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        /// <summary>
        /// The setting MIRIRO_PUSH_TOKEN, else the token kept in the data folder, made on first read.
        /// </summary>
        public string Token
        {
            get
            {
                var token = Environment.GetEnvironmentVariable("MIRIRO_PUSH_TOKEN");
                if (!string.IsNullOrEmpty(token))
                    return token;

                if (!File.Exists(TokenFile))
                    File.WriteAllText(TokenFile, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(TokenFile).Trim();
            }
        }

        /// <summary>
        /// Raises OnTokenRefresh with the current token (a new one after UnregisterForPushNotifications).
        /// </summary>
        public void RegisterForPushNotifications()
            => OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(Token));

        /// <summary>
        /// Drops the kept token, so the next one is new.
        /// </summary>
        public void UnregisterForPushNotifications()
            => File.Delete(TokenFile);

        /// <summary>
        /// A notification with the given data arrives (tests, the screen stand-in's "push").
        /// </summary>
        public void ReceiveNotification(IDictionary<string, object> data)
            => OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));

        /// <summary>
        /// The user taps a notification with the given data.
        /// </summary>
        public void OpenNotification(IDictionary<string, object> data)
            => OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));
    }
}
