/*
 * Forwards log lines and device key-value strings to the Bugfender SDK's shared instance, so
 * shared code can log through the platform analytics interface.
 */
using Bugfender.Sdk;
using EvsaRix.Platform.Interfaces.Analytics;

namespace EvsaRix.App.Droid.PlatformImplementations.Analytics
{
    public class BugfenderInstance : IBugfenderInstance
    {
        public void Log(string e)
        {
            BugfenderBinding.Instance.WriteLine(e);
        }
        /// <summary>
        /// The untagged overload writes a plain line, while this tagged one logs at info level.
        /// </summary>
        public void Log(string tag, string e)
        {
            BugfenderBinding.Instance.Info(tag, e);
        }
        public void SetDeviceString(string key, string value)
        {
            BugfenderBinding.Instance.SetDeviceString(key, value);
        }
    }
}
