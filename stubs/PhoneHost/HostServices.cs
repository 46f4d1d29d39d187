// Stand-ins for the phone's own services that the app reaches through DependencyService: files,
// orientation, notification permission, and (until the Android part builds) analytics, Bugfender
// and Kochava, which print what they are given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvsaRix.App.CustomControls.Interfaces;
using EvsaRix.Platform.Interfaces.Analytics;
using EvsaRix.Platform.Interfaces.FileHandler;
using EvsaRix.Platform.Interfaces.Kochava;
using EvsaRix.Platform.Interfaces.Notifications;
using EvsaRix.Platform.Interfaces.Sound;
using XLabs.Platform.Device;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    public static class HostServices
    {
        public static void Register()
        {
            DependencyService.Register<ISystemResourcesProvider, HeadlessResources>();
            DependencyService.Register<IFileHandler, FileHandler>();
            DependencyService.Register<IOrientationHandler, OrientationHandler>();
            DependencyService.Register<INotificationsInterface, Notifications>();
            DependencyService.Register<IFireAnalyticalEvents, Analytics>();
            DependencyService.Register<IBugfenderInstance, Bugfender>();
            DependencyService.Register<IKochavaNotifications, Kochava>();
            DependencyService.Register<RecorderInterface, Microphone>();
            var device = new PhoneDevice();
            XLabs.Ioc.Resolver.SetResolver(type => type == typeof(IDevice) ? device : null);
        }
    }

    /// <summary>The phone's screen for XLabs: a 1080 x 1920 display at 420 dpi.</summary>
    public class PhoneDevice : IDevice, IDisplay
    {
        public IDisplay Display => this;
        public double Xdpi => 420;
    }

    /// <summary>
    /// App data under the user's local data folder; the common assets are the files shipped in
    /// 002_EvsaRixApp/assets, copied next to the program by the build.
    /// </summary>
    public class FileHandler : IFileHandler
    {
        static string Root => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvsaRix", "files");

        public string GetAppDataPath(string userId)
        {
            var path = Path.Combine(Root, userId ?? "");
            Directory.CreateDirectory(path);
            return path;
        }

        public string GetCommonAssetPath(string fileName, bool overwrite = true)
        {
            return Path.Combine(AppContext.BaseDirectory, "assets", fileName);
        }

        public void DeleteFile(string relativePath, string userId)
        {
            var path = Path.Combine(GetAppDataPath(userId), relativePath);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public void DeleteAllFiles(string userId)
        {
            var path = GetAppDataPath(userId);
            Directory.Delete(path, true);
        }
    }

    public class OrientationHandler : IOrientationHandler
    {
        public void ForceLandscape() => Console.Error.WriteLine("[orientation] landscape");
        public void ForcePortrait() => Console.Error.WriteLine("[orientation] portrait");
    }

    public class Notifications : INotificationsInterface
    {
        /// <summary>EVSARIX_NOTIFICATIONS=off stands for a user who has not allowed notifications.</summary>
        public bool registeredForNotifications() => Environment.GetEnvironmentVariable("EVSARIX_NOTIFICATIONS") != "off";
    }

    public class Analytics : IFireAnalyticalEvents
    {
        public void LogEvent(string eventId) => Console.Error.WriteLine($"[analytics] {eventId}");
        public void LogEvent(string eventId, string paramName, string value) => Console.Error.WriteLine($"[analytics] {eventId} {paramName}={value}");
        public void LogEvent(string eventId, IDictionary<string, string> parameters)
            => Console.Error.WriteLine($"[analytics] {eventId} {string.Join(" ", parameters.Select(p => p.Key + "=" + p.Value))}");
        public void SetUserProperty(string userProperty, string value) => Console.Error.WriteLine($"[analytics] user {userProperty}={value}");
    }

    public class Bugfender : IBugfenderInstance
    {
        public void Log(string e) => Console.Error.WriteLine($"[bugfender] {e}");
        public void Log(string tag, string e) => Console.Error.WriteLine($"[bugfender] {tag}: {e}");
        public void SetDeviceString(string key, string value) => Console.Error.WriteLine($"[bugfender] {key}={value}");
    }

    public class Kochava : IKochavaNotifications
    {
        public void SetDeviceToken(string token) => Console.Error.WriteLine($"[kochava] token {token}");
    }
}
