using System;

namespace EvsaRix.Common.Helpers
{
    public static class EnvironmentVariables
    {
        /// <summary>
        /// Native library names for OpenAL and FluidSynth.
        /// </summary>
        public const string openal = "openal32";

        public const string fluidSynth = "fluidsynth";

        public const double fluidSynthVolume = 1;

        /// <summary>
        /// The environment variable EVSARIX_API overrides it.
        /// </summary>
        public static readonly string APIPath = Environment.GetEnvironmentVariable("EVSARIX_API") ?? "https://api.musicpractice.example";

        /// <summary>
        /// Host name only, with no scheme, unlike APIPath; taken from APIPath.
        /// </summary>
        public static readonly string PingPath = new Uri(APIPath).Host;

        /// <summary>
        /// Port of APIPath (443 for https without a port), to which the ping connects.
        /// </summary>
        public static readonly int PingPort = new Uri(APIPath).Port;

        public const string AppCenterKey = "<app-center-key>";

        public const string PortalPath = @"https://my.musicpractice.example//";

        /// <summary>
        /// The environment variable EVSARIX_BLOB overrides it.
        /// </summary>
        public static readonly string PhoneBlobConnection = Environment.GetEnvironmentVariable("EVSARIX_BLOB") ?? @"DefaultEndpointsProtocol=https;AccountName=<storage-account-name>;AccountKey=<storage-account-key>;EndpointSuffix=core.windows.net";

        /// <summary>
        /// Syslog receiver as "host[:port]" (UDP); the environment variable EVSARIX_SYSLOG
        /// overrides it. The host must be an IP literal.
        /// </summary>
        static readonly string syslog = Environment.GetEnvironmentVariable("EVSARIX_SYSLOG") ?? "10.0.2.5:1028";

        public static readonly string SyslogHost = syslog.Split(':')[0];

        /// <summary>
        /// 1028 when the setting names no port.
        /// </summary>
        public static readonly int SyslogPort = syslog.Contains(":") ? int.Parse(syslog.Split(':')[1]) : 1028;

        /// <summary>
        /// Base URL of the child-account (KWS) service; the environment variable EVSARIX_KWS
        /// overrides it.
        /// </summary>
        public static readonly string KwsPath = Environment.GetEnvironmentVariable("EVSARIX_KWS") ?? "https://kws.musicpractice.example";
        
    }
}
