// Stand-in for Firebase Analytics on Android: writes each event and user property to the console log.
// Event names follow Firebase's rule (a letter, then up to 39 letters, digits or underscores); any
// other name is refused.
using System;
using System.Text.RegularExpressions;

namespace Firebase.Analytics
{
    public class FirebaseAnalytics
    {
        static readonly FirebaseAnalytics instance = new FirebaseAnalytics();

        public static FirebaseAnalytics GetInstance(Android.Content.Context context) => instance;

        public void LogEvent(string name, Android.OS.Bundle parameters)
        {
            if (name == null || !Regex.IsMatch(name, "^[A-Za-z][A-Za-z0-9_]{0,39}$"))
            {
                throw new ArgumentException($"Invalid event name: {name}");
            }
            Console.Error.WriteLine($"[firebase] {name}{(parameters == null ? "" : " " + parameters)}");
        }

        public void SetUserProperty(string name, string value) => Console.Error.WriteLine($"[firebase] user {name}={value}");
    }
}
