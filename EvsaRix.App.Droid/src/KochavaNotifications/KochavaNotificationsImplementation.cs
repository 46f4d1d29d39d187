/*
 * Sends a push token to the Kochava tracker, but only when the app's notifications service reports
 * that the device has registered for notifications.
 */
using System;
using Com.Kochava.Base;
using EvsaRix.Platform.Interfaces.Kochava;
using EvsaRix.Platform.Interfaces.Notifications;
using Xamarin.Forms;


namespace EvsaRix.App.Droid.PlatformImplementations.KochavaNotifications
{
    public class KochavaNotificationsImplementation : IKochavaNotifications
    {
        static INotificationsInterface NotificationsInterface;

        public void SetDeviceToken(String token)
        {
            // Resolved again on every call and kept in a static field that all instances share.
            NotificationsInterface = DependencyService.Get<INotificationsInterface>(DependencyFetchTarget.GlobalInstance);
            if (NotificationsInterface.registeredForNotifications())
            {
                Tracker.AddPushToken(token);
            }
        }
    }
}
