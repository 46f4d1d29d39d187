/*
 * Sends analytics events and user properties to Firebase Analytics on Android, getting the
 * Firebase instance from the current activity's application context on every call. The two shorter
 * LogEvent overloads both lead into the dictionary overload, which copies string pairs into an
 * Android Bundle. If Firebase throws while logging an event, the error goes to App Center Crashes
 * along with the event id and parameters instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Firebase.Analytics;
using EvsaRix.Platform.Interfaces.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.CurrentActivity;

namespace EvsaRix.App.Droid.PlatformImplementations.Analytics
{
    public class FireAnalyticalEvents: IFireAnalyticalEvents
    {
        public void LogEvent(string eventId)
        {
            // Passing null sends the event through the branch that logs it without a Bundle.
            LogEvent(eventId, null);
        }

        public void LogEvent(string eventId, string paramName, string value)
        {
            // A null paramName makes the dictionary initializer throw before the try block, so
            // that exception reaches the caller.
            LogEvent(eventId, new Dictionary<string, string> { { paramName, value } });
        }

        public void LogEvent(string eventId, IDictionary<string, string> parameters)
        {
            // This call sits outside both try blocks, so a failure here is not sent to Crashes.
            FirebaseAnalytics fa = FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);

            if (parameters == null)
            {
                try
                {
                    fa.LogEvent(eventId, null);
                }
                catch (Exception ex)
                {
                    var analyticalInfo = new Dictionary<string, string>
                    {
                        { "Context", "LogEvent(string eventId, IDictionary<string, string> parameters)"},
                        { "Event_ID", eventId},
                        { "Parameters", "null"}
                    };
                    Crashes.TrackError(ex, analyticalInfo);
                }
            }
            else
            {
                var parametersBundle = new Bundle();

                // Each key appears once, since it comes from a dictionary, and every value is
                // stored as a string extra.
                foreach (var d in parameters)
                {
                    parametersBundle.PutString(d.Key, d.Value);
                }

                try
                {
                    fa.LogEvent(eventId, parametersBundle);
                }
                catch (Exception ex)
                {
                    var analyticalInfo = new Dictionary<string, string>
                    {
                        { "Context", "LogEvent(string eventId, IDictionary<string, string> parameters)"},
                        { "Event_ID", eventId },
                        { "Parameters", parametersBundle.ToString() }
                    };
                    Crashes.TrackError(ex, analyticalInfo);
                }
            }
        }

        public void SetUserProperty(string userProperty, string parameters)
        {

            FirebaseAnalytics fa = FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);
            // There is no try/catch here, so any exception from Firebase goes to the caller.
            fa.SetUserProperty(userProperty, parameters);
        }
    }
}
