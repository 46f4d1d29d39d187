using System.ComponentModel;

namespace ObsaVia.DTO.Enum
{
    public static class Enums
    {
        /// <summary>
        /// Blob containers the app uploads to; the Description is the container name.
        /// </summary>
        public enum AzureContainer
        {
            [Description("songs")]
            Songs,

            [Description("midiimages")]
            MidiImages
        }
    }
}
