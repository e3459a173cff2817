// Stand-in for the Plugin.FirebasePushNotification package, which NuGet doesn't serve: the push
// service. The host or a test plays the part of Firebase by delivering a token or a
// notification, which raises the matching event on the caller's thread.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new PushService();

        sealed class PushService : IFirebasePushNotification
        {
            public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;
            public event FirebasePushNotificationDataEventHandler OnNotificationReceived;

            public void DeliverToken(string token) =>
                OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token));

            public void DeliverNotification(IDictionary<string, object> data) =>
                OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));
        }
    }

    public interface IFirebasePushNotification
    {
        event FirebasePushNotificationTokenEventHandler OnTokenRefresh;
        event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        /// <summary>Delivers a new registration token, as the push service does; raises OnTokenRefresh.</summary>
        void DeliverToken(string token);

        /// <summary>Delivers a notification's data, as the push service does; raises OnNotificationReceived.</summary>
        void DeliverNotification(IDictionary<string, object> data);
    }

    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) => Token = token;

        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) =>
            Data = data ?? new Dictionary<string, object>();

        public IDictionary<string, object> Data { get; }
    }
}
