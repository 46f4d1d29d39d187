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

        public const string APIPath = "https://api.musicpractice.example";

        /// <summary>
        /// Host name only, with no scheme, unlike APIPath.
        /// </summary>
        public const string PingPath = "api.musicpractice.example";

        public const string AppCenterKey = "<app-center-key>";

        public const string PortalPath = @"https://my.musicpractice.example//";

        public const string PhoneBlobConnection = @"DefaultEndpointsProtocol=https;AccountName=<storage-account-name>;AccountKey=<storage-account-key>;EndpointSuffix=core.windows.net";
        
    }
}
