// The phone's services that the app reaches through DependencyService: the Android part's analytics,
// Bugfender and Kochava implementations, and stand-ins for files, orientation, notification
// permission and the microphone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvsaRix.App.CustomControls.Interfaces;
using EvsaRix.App.Droid.PlatformImplementations.Analytics;
using EvsaRix.App.Droid.PlatformImplementations.KochavaNotifications;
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
            DependencyService.Register<IFireAnalyticalEvents, FireAnalyticalEvents>();
            DependencyService.Register<IBugfenderInstance, BugfenderInstance>();
            DependencyService.Register<IKochavaNotifications, KochavaNotificationsImplementation>();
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
    /// EvsaRix.App/assets, copied next to the program by the build.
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
}
