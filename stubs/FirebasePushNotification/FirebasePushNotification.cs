// Stand-in for Plugin.FirebasePushNotification: there is no push service off the phone, so there is
// no token and no notification ever arrives.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new NoPushNotification();
    }

    public interface IFirebasePushNotification
    {
        // The device's push token; null when there is none.
        string Token { get; }

        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;

        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationAction;
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : FirebasePushNotificationDataEventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data, string identifier) : base(data)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }
    }

    internal class NoPushNotification : IFirebasePushNotification
    {
        public NoPushNotification()
        {
            Console.Error.WriteLine("[FirebasePush] no push service: the token is null and no notification will arrive");
        }

        public string Token => null;

        // Nothing is ever raised, so the handlers are not kept.
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived { add { } remove { } }

        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened { add { } remove { } }

        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationAction { add { } remove { } }
    }
}
