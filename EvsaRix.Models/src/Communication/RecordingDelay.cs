/*
 * Stores one float in the local database, keyed by that float's text, so changing the value
 * changes the key.
 */
using EvsaRix.Models.SongLibrary;
using EvsaRix.LocalDB;
using ObsaVia.DTO.Device;

namespace EvsaRix.Models.Communication
{
    public class RecordingDelay : DBModel
    {
        public RecordingDelay() { }
        public RecordingDelay(float delay)
        {
            this.OriginalMessage = delay;
        }

        public float OriginalMessage { get; set; }


        public override string GetPrimaryKey()
        {
            // float.ToString uses the current culture, so 0.25 becomes "0.25" or "0,25" depending
            // on device settings.
            return this.OriginalMessage.ToString();
        }

    }
}
