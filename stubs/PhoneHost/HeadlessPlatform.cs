// Stand-in for the phone's platform layer: the Xamarin.Forms platform services with one UI thread
// (a queue that BeginInvokeOnMainThread, timers and the animation ticker post to), and no renderer.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    public class UiThread
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        long lastActivity = Stopwatch.GetTimestamp();
        int busy;

        public UiThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public void Post(Action action)
        {
            Interlocked.Exchange(ref lastActivity, Stopwatch.GetTimestamp());
            queue.Add(action);
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
            {
                return func();
            }
            var done = new TaskCompletionSource<T>();
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>How many actions have run.</summary>
        public long Actions => Interlocked.Read(ref actions);

        /// <summary>How long actions have run in all.</summary>
        public TimeSpan Busy => TimeSpan.FromSeconds(Interlocked.Read(ref busyTicks) / (double)Stopwatch.Frequency);

        long actions;
        long busyTicks;

        /// <summary>How long the queue has been empty and nothing has run.</summary>
        public TimeSpan Quiet => queue.Count > 0 || busy > 0 ? TimeSpan.Zero
            : TimeSpan.FromSeconds((Stopwatch.GetTimestamp() - Interlocked.Read(ref lastActivity)) / (double)Stopwatch.Frequency);

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                long started = Stopwatch.GetTimestamp();
                Interlocked.Exchange(ref busy, 1);
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // An action that throws is only logged and the loop goes on with the next one,
                    // whereas on Android an unhandled exception on the UI thread ends the app.
                    Console.Error.WriteLine("[ui] " + ex);
                }
                Interlocked.Exchange(ref lastActivity, Stopwatch.GetTimestamp());
                Interlocked.Add(ref busyTicks, Stopwatch.GetTimestamp() - started);
                Interlocked.Increment(ref actions);
                Interlocked.Exchange(ref busy, 0);
            }
        }

        class UiContext : SynchronizationContext
        {
            readonly UiThread ui;
            public UiContext(UiThread ui) { this.ui = ui; }
            public override void Post(SendOrPostCallback d, object state) => ui.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => ui.Invoke(() => { d(state); return 0; });
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class HeadlessPlatformServices : IPlatformServices
    {
        readonly UiThread ui;
        public HeadlessPlatformServices(UiThread ui) { this.ui = ui; }

        public bool IsInvokeRequired => !ui.IsCurrent;
        /// <summary>
        /// Always Light here, while on Android it follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => ui.Post(action);

        public Ticker CreateTicker() => new HeadlessTicker(ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 20;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            return await client.GetStreamAsync(uri, cancellationToken);
        }

        /// <summary>
        /// Throws here, while Xamarin.Forms on Android returns an isolated storage file.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Only writes the URI to the console, while on Android it is opened with an intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Post(() =>
            {
                if (timer == null)
                {
                    return;
                }
                if (!callback())
                {
                    timer.Dispose();
                    timer = null;
                    return;
                }
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Every native view measures as its constraints capped at 100 by 20, whatever it holds,
        /// while on Android the native control measures itself.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 20)));
    }

    class HeadlessTicker : Ticker
    {
        readonly UiThread ui;
        Timer timer;
        public HeadlessTicker(UiThread ui) { this.ui = ui; }
        protected override void EnableTimer() => timer = new Timer(_ => ui.Post(() => SendSignals()), null, 16, 16);
        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    public class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(411, 731);
        public override double ScalingFactor => 2.625;
    }

    public class HeadlessResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
