/*
 * Carries one log entry; the constructor stamps it with the machine name and UTC creation time,
 * and defaults the severity to Info and the app name to a fixed value.
 */
using System;
namespace ObsaVia.Service.Logging
{
    public class Message
    {
        public Message()
        {
            this.HostName = Environment.MachineName;
            this.EventTime = DateTime.UtcNow;
            this.SeverityType = Logger.Severity.Info;
            this.AppName = "Conversion Service";
        }
        public String Content { get; set; }
        public String HostName { get; internal set; }
        public String AppName { get; set; }
        public Logger.Severity SeverityType { get; set; }
        public DateTime EventTime { get; internal set; }
    }
}
