// Stand-in for the Plugin.FirebasePushNotification package: registering makes a local token, and
// NotificationOpened (the text screen's `push` command) raises OnNotificationOpened.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new FirebasePushNotificationManager();
    }

    public interface IFirebasePushNotification
    {
        string Token { get; }
        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationAction;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationDeleted;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationOpened;
        void RegisterForPushNotifications();
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        public string Token { get; private set; }
        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        /// <summary>
        /// In this stub nothing raises OnNotificationReceived, OnNotificationAction or
        /// OnNotificationDeleted, while the plugin raises them when a notification arrives, is
        /// acted on or is dismissed.
        /// </summary>
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationAction;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationDeleted;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationOpened;

        /// <summary>The device keeps one token; each registration reports it again.</summary>
        public void RegisterForPushNotifications()
        {
            Token = Token ?? Guid.NewGuid().ToString("N");
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(Token));
        }

        public void NotificationOpened(IDictionary<string, object> data)
            => OnNotificationOpened?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));

        /// <summary>A fresh start of the app's process: the handlers of an earlier app are gone (the device keeps its token).</summary>
        public void Reset()
        {
            OnTokenRefresh = null;
            OnNotificationReceived = OnNotificationAction = OnNotificationDeleted = OnNotificationOpened = null;
        }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) => Data = data;
        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) => Token = token;
        public string Token { get; }
    }
}
