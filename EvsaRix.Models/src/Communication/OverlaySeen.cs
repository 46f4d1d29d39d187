/*
 * Stores one integer in the local database and uses that integer's text as its key, so 3 is stored
 * under "3" and two records with the same number share a key.
 */
using EvsaRix.Models.SongLibrary;
using EvsaRix.LocalDB;
using ObsaVia.DTO.Device;

namespace EvsaRix.Models.Communication
{
    public class OverlaySeen : DBModel
    {
        public OverlaySeen() { }
        public OverlaySeen(int seen)
        {
            this.OriginalMessage = seen;
        }

        public int OriginalMessage { get; set; }


        public override string GetPrimaryKey()
        {
            return this.OriginalMessage.ToString();
        }

    }
}
