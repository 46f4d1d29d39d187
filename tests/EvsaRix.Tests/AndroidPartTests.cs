/*
 * Tests the Android analytics and push-token services and the logger by watching what they emit.
 * Analytics and push-token calls are checked on standard error, and the logger is checked through
 * UDP syslog datagrams. ErrorOutput swaps Console.Error for a StringWriter around one action, so
 * each assertion sees only what that call wrote. The syslog test binds its listener to the host
 * and port that PhoneFixture put in EVSARIX_SYSLOG before it makes the app log anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EvsaRix.App.Droid.PlatformImplementations.Analytics;
using EvsaRix.App.Droid.PlatformImplementations.KochavaNotifications;
using EvsaRix.Sheetmusic;
using ObsaVia.Service.Logger;
using Xunit;

namespace EvsaRix.Tests
{
    public class AndroidPartTests : PhoneTest
    {
        public AndroidPartTests(PhoneFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Restoring the previous writer in finally means a throwing action cannot leave every
        /// later line of standard error captured in this writer.
        /// </summary>
        static string ErrorOutput(Action action)
        {
            var previous = Console.Error;
            var captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(previous);
            }
            return captured.ToString();
        }

        [Fact]
        public void FireAnalyticalEventsSendsParametersAsBundleAndSwallowsFailures()
        {
            var analytics = new FireAnalyticalEvents();
            // The two trailing arguments show up as one bundle entry, Song=Round.
            var log = ErrorOutput(() => analytics.LogEvent("SongOpened", "Song", "Round"));
            Assert.Contains("[firebase] SongOpened Bundle[{Song=Round}]", log);

            // An event name with spaces gives no firebase line but an [AppCenter] line, and the
            // call returns without throwing.
            log = ErrorOutput(() => analytics.LogEvent("Not a valid event name"));
            Assert.DoesNotContain("[firebase]", log);
            Assert.Contains("[AppCenter]", log);
        }

        [Fact]
        public void KochavaGetsTheTokenOnlyWhenNotificationsAreAllowed()
        {
            var kochava = new KochavaNotificationsImplementation();
            try
            {
                // Clearing the variable in finally keeps "off" from leaking into later tests that
                // share the phone collection.
                Environment.SetEnvironmentVariable("EVSARIX_NOTIFICATIONS", "off");
                Assert.DoesNotContain("[kochava]", ErrorOutput(() => kochava.SetDeviceToken("token-1")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("EVSARIX_NOTIFICATIONS", null);
            }
            Assert.Contains("[kochava] push token token-1", ErrorOutput(() => kochava.SetDeviceToken("token-1")));
        }

        [Fact]
        public void FailedTempoChangeLogsToSyslogWithItsSeverity()
        {
            var setting = Environment.GetEnvironmentVariable("EVSARIX_SYSLOG").Split(':');
            using var listener = new UdpClient(new IPEndPoint(IPAddress.Parse(setting[0]), int.Parse(setting[1])));
            // Receive throws after 5 seconds without a datagram, so the loop below fails instead
            // of hanging if the failure line never arrives.
            listener.Client.ReceiveTimeout = 5000;

            Logger.Log("Plain line");
            new SheetMusicHandler().SetGlobalTempo(null, 120);

            var lines = new List<string>();
            var from = new IPEndPoint(IPAddress.Any, 0);
            // Other log lines from the app may arrive in between, so datagrams are collected until
            // the failure line is among them.
            while (!lines.Any(l => l.EndsWith("Failed to set global tempo, Bad music scan")))
            {
                lines.Add(Encoding.UTF8.GetString(listener.Receive(ref from)));
            }
            string app = "HHConversion-" + AppDomain.CurrentDomain.FriendlyName;
            // In the syslog priority field, <6> is severity informational and <3> is severity
            // error, both with facility 0.
            Assert.Contains(lines, l => l.StartsWith("<6>") && l.EndsWith($"{Environment.MachineName} {app} : Plain line"));
            Assert.Contains(lines, l => l.StartsWith("<3>") && l.EndsWith($"{app} : Failed to set global tempo, Bad music scan"));
            // The loop stopped on the failure line, so the last line is that one; it must start
            // with a month abbreviation, a day and an hh:mm:ss time.
            Assert.Matches(@"^<3>[A-Z][a-z]{2} \d{1,2} \d{2}:\d{2}:\d{2} ", lines.Last());
        }
    }
}
