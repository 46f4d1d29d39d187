using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EvsaRix.App;
using EvsaRix.App.Enigne;
using EvsaRix.App.Enigne.Helpers;
using Microsoft.AspNetCore.Builder;
using PhoneHost;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace EvsaRix.Tests
{
    /// <summary>
    /// One phone and one backend stand-in for all tests: the app keeps static state (the engine,
    /// the popup stack, the platform services), as it does on a real phone.
    /// </summary>
    public class PhoneFixture : IDisposable
    {
        public Phone Phone { get; }
        public string ApiUrl { get; }
        WebApplication backend;
        Process azurite;

        public PhoneFixture()
        {
            var home = Path.Combine(Path.GetTempPath(), "evsarix-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            // A backend is built for every test: no file watchers on its settings.
            Environment.SetEnvironmentVariable("DOTNET_hostBuilder__reloadConfigOnChange", "false");
            ApiUrl = "http://127.0.0.1:" + FreePort();
            Environment.SetEnvironmentVariable("EVSARIX_API", ApiUrl);
            Environment.SetEnvironmentVariable("EVSARIX_KWS", ApiUrl + "/kws");
            Environment.SetEnvironmentVariable("EVSARIX_SYSLOG", "127.0.0.1:" + FreePort());
            StartBlobStorage(home);
            StartBackend();
            Phone = Phone.Start();
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Azurite from stubs/node_modules on a free port, with its well-known development account.
        /// </summary>
        void StartBlobStorage(string home)
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "EvsaRix.sln")))
            {
                root = root.Parent;
            }
            int port = FreePort();
            azurite = Process.Start(new ProcessStartInfo("node",
                $"stubs/node_modules/azurite/dist/src/blob/main.js --silent --skipApiVersionCheck --blobHost 127.0.0.1 --blobPort {port} --location \"{Path.Combine(home, "azurite")}\"")
            {
                WorkingDirectory = root.FullName,
                RedirectStandardOutput = true,
            });
            Environment.SetEnvironmentVariable("EVSARIX_BLOB", "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;"
                + "AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;"
                + $"BlobEndpoint=http://127.0.0.1:{port}/devstoreaccount1;");
        }

        /// <summary>A fresh backend: its state starts from the seeded songbook again.</summary>
        public void StartBackend()
        {
            backend = EvsaRix.ApiServer.Program.Build(new[] { "--urls", ApiUrl });
            backend.StartAsync().GetAwaiter().GetResult();
        }

        public void StopBackend()
        {
            if (backend != null)
            {
                backend.StopAsync().GetAwaiter().GetResult();
                backend.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
            backend = null;
        }

        /// <summary>
        /// Back to a signed-out phone on the walkthrough, as after a fresh install.
        /// </summary>
        public void Reset()
        {
            if (backend == null)
            {
                StartBackend();
            }
            Phone.Settle();
            Phone.Ui.Invoke(() =>
            {
                PopupNavigation.Instance.PopAllAsync(false);
                Manager.CommsManager.LogOut();
                SessionHandler.ClearAll();
                var app = Phone.App;
                app.MainPage = new NavigationPage(new Walkthrough());
                app.MainPage.SendAppearing();
                return 0;
            });
            Phone.Settle();
        }

        public void Dispose()
        {
            StopBackend();
            azurite?.Kill();
        }
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }

    /// <summary>Each test starts on a signed-out phone with a fresh backend.</summary>
    [Collection("phone")]
    public abstract class PhoneTest
    {
        protected readonly PhoneFixture Fixture;
        protected readonly Phone Phone;

        protected PhoneTest(PhoneFixture fixture)
        {
            Fixture = fixture;
            Phone = fixture.Phone;
            fixture.StopBackend();
            fixture.Reset();
        }

        /// <summary>Taps the first element on screen whose text holds the given text.</summary>
        protected string Tap(string text)
        {
            Phone.Run("tap " + Phone.Find(text));
            return Phone.Render();
        }

        protected string Screen => Phone.Render();

        /// <summary>The numbers of the elements of one kind on screen (Slider, Entry, ...).</summary>
        protected List<int> Numbers(string kind)
        {
            return Screen.Split('\n').Where(l => l.StartsWith("[") && l.Contains("] " + kind + " "))
                .Select(l => int.Parse(l.Substring(1, l.IndexOf(']') - 1))).ToList();
        }
    }
}
