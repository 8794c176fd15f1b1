// Stands in for Plugin.FirebasePushNotification. There is no push service here: the host raises a
// token refresh or an opened notification through FirebasePushNotificationStandIn.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) => Token = token;
        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) => Data = data;
        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data) => Data = data;
        public IDictionary<string, object> Data { get; }
    }

    public interface IFirebasePushNotification
    {
        string Token { get; }
        void Subscribe(string topic);
        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
    }

    public class FirebasePushNotificationStandIn : IFirebasePushNotification
    {
        /// <summary>
        /// Null until the host calls RaiseTokenRefresh, whereas the plugin fills it in once the
        /// device registers with the push service.
        /// </summary>
        public string Token { get; private set; }
        public void Subscribe(string topic) { } // topics live on the push service, which this machine lacks
        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        /// <summary>
        /// Nothing in this stub raises this event; the plugin raises it when a notification
        /// arrives.
        /// </summary>
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        public void RaiseTokenRefresh(string token)
        {
            Token = token;
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token));
        }

        public void RaiseNotificationOpened(IDictionary<string, object> data) =>
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; set; } = new FirebasePushNotificationStandIn();
    }
}
