/*
 * Sends service log lines to syslog through one shared static sender; public overloads tag each
 * line with the AppDomain name and a severity, and the private overload expands exceptions into
 * several lines. The first use of the class logs a start notice.
 */
using System;
using EvsaRix.Common.Helpers;
using ObsaVia.Service.Logging;
namespace ObsaVia.Service.Logger
{
    public static class Logger
    {
        /// <summary>
        /// Initialized before the static constructor body runs, so the start notice already has a
        /// sender.
        /// </summary>
        private static SyslogSender log = new SyslogSender(EnvironmentVariables.SyslogHost);
        static Logger()
        {
            Log("Service Started");
        }
        public static void Log(string message)
        {
            Log("HHConversion-" + AppDomain.CurrentDomain.FriendlyName, message, Severity.Info);
        }
        public static void Log(string message, Severity sev)
        {
            Log("HHConversion-" + AppDomain.CurrentDomain.FriendlyName, message, sev);
        }
        public static void Log(string message, Exception ex)
        {
            Log("HHConversion-" + AppDomain.CurrentDomain.FriendlyName, message, Severity.Error, ex);
        }
        private static void Log(string AppName, string Message, Severity sev, Exception ex = null)
        {
            // Inner exceptions are sent first; with one inner exception the order is inner stack
            // trace, inner message twice, outer stack trace, outer message, then the caller's
            // text.
            if (ex != null && ex.InnerException != null)
                Log(AppName, ex.InnerException.Message, sev, ex.InnerException);
            if (ex != null)
            {
                log.Send(new Message()
                {
                    AppName = AppName,
                    Content = Convert.ToString(ex.StackTrace),
                    SeverityType = sev
                });
                log.Send(new Message()
                {
                    AppName = AppName.ToString(),
                    Content = ex.Message,
                    SeverityType = sev
                });
            }

            log.Send(new Message()
            {
                AppName = AppName.ToString(),
                Content = Message,
                SeverityType = sev
            });
        }
    }
    public enum Severity
    {
        Critical,
        Alert,

        /// <summary>
        /// Sent as the number in the syslog priority prefix.
        /// </summary>
        Error = 3,
        Warning = 4,
        Info = 6,
    }
}
