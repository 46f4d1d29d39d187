/*
 * Builds the main page from its XAML and, in the constructor, subscribes handlers to the push
 * notification plugin's received, opened and action events.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.FirebasePushNotification;


namespace EvsaRix.App
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();


            // These subscriptions go on the shared CrossFirebasePushNotification.Current instance,
            // so each new MainPage adds one more set of handlers to it.
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                
            };
            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                
                foreach (var data in p.Data)
                {
                    
                }
                
            };
            CrossFirebasePushNotification.Current.OnNotificationAction += (s, p) =>
            {
                // The action handler only walks the notification data when the action carries a
                // non-empty identifier.
                if (!String.IsNullOrEmpty(p.Identifier))
                {
                    
                    foreach (var data in p.Data)
                    {

                    }
                    
                }
                
            };
        }
    }
}
