// Stand-in for the phone: sets up the headless platform, registers the phone's services, starts the
// app and lets a reader drive its screen.
using System;
using System.Linq;
using System.Threading;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    public class Phone
    {
        public UiThread Ui { get; } = new UiThread();
        public Screen Screen { get; } = new Screen();
        public EvsaRix.App.App App { get; private set; }

        public static Phone Start()
        {
            var phone = new Phone();
            Device.PlatformServices = new HeadlessPlatformServices(phone.Ui);
            Device.Info = new HeadlessDeviceInfo();
            HostServices.Register();
            phone.App = phone.Ui.Invoke(() =>
            {
                var app = new EvsaRix.App.App();
                FollowPages(app);
                app.SendStart();
                app.MainPage.SendAppearing();
                return app;
            });
            phone.Settle();
            return phone;
        }

        /// <summary>
        /// What the phone's navigation does: the page that leaves the top of the stack disappears
        /// and the one that reaches it appears.
        /// </summary>
        static void FollowPages(Application app)
        {
            void Follow(Page main)
            {
                if (main is NavigationPage navigation)
                {
                    navigation.PropertyChanging += (s, e) =>
                    {
                        if (e.PropertyName == nameof(NavigationPage.CurrentPage))
                        {
                            navigation.CurrentPage?.SendDisappearing();
                        }
                    };
                    navigation.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(NavigationPage.CurrentPage))
                        {
                            navigation.CurrentPage?.SendAppearing();
                        }
                    };
                }
            }
            Follow(app.MainPage);
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    Follow(app.MainPage);
                }
            };
        }

        /// <summary>
        /// Lets queued work run until the UI thread has been quiet for a moment and no loader is
        /// showing, or the time is up.
        /// </summary>
        public void Settle(double maxSeconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(maxSeconds);
            while (DateTime.UtcNow < deadline)
            {
                Thread.Sleep(50);
                bool loading = PopupNavigation.Instance.PopupStack.LastOrDefault() is EvsaRix.App.Loader;
                if (!loading && Ui.Quiet > TimeSpan.FromMilliseconds(400))
                {
                    return;
                }
            }
        }

        public string Render() => Ui.Invoke(() => Screen.Render());

        /// <summary>The number of the first element on screen whose text holds the given text.</summary>
        public int Find(string text)
        {
            foreach (var line in Render().Split('\n'))
            {
                int quote = line.IndexOf('"');
                if (line.StartsWith("[") && quote > 0 && line.Substring(quote).Contains(text))
                {
                    return int.Parse(line.Substring(1, line.IndexOf(']') - 1));
                }
            }
            throw new ArgumentException($"\"{text}\" is not on the screen");
        }

        /// <summary>Runs one command; returns false for quit.</summary>
        public bool Run(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return true;
            }
            switch (parts[0])
            {
                case "quit":
                    return false;
                case "tap":
                    Ui.Invoke(() => { Screen.Tap(int.Parse(parts[1])); return 0; });
                    break;
                case "type":
                    Ui.Invoke(() => { Screen.Type(int.Parse(parts[1]), parts.Length > 2 ? parts[2] : ""); return 0; });
                    break;
                case "back":
                    Ui.Invoke(() => { Screen.Back(); return 0; });
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                case "pick":
                    Xamarin.Essentials.FilePicker.Answer(line.Trim().Substring(4).Trim());
                    break;
                default:
                    throw new ArgumentException("commands: tap N, type N text, back, wait SECONDS, pick PATH, quit");
            }
            Settle();
            return true;
        }
    }

    public static class Program
    {
        public static void Main()
        {
            var phone = Phone.Start();
            Console.Write(phone.Render());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    if (!phone.Run(line))
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
                Console.Write(phone.Render());
            }
            EvsaRix.App.Enigne.Manager.CommsManager?.Stop();
        }
    }
}
