/*
 * Stores a song view model in the local database keyed by the song's ID, so saving the same song
 * again reuses its key.
 */
using EvsaRix.Models.SongLibrary;
using EvsaRix.LocalDB;
using ObsaVia.DTO.Device;

namespace EvsaRix.Models.Communication
{
    public class RecentlyPractised<T> : DBModel where T : SongViewModel
    {
        /// <summary>
        /// Leaves OriginalMessage null, so GetPrimaryKey throws until a song is assigned.
        /// </summary>
        public RecentlyPractised() { }
        public RecentlyPractised(T Song)
        {
            this.OriginalMessage = Song;
        }

        public T OriginalMessage { get; set; }

        public override string GetPrimaryKey()
        {
            return this.OriginalMessage.ID.ToString();
        }

    }
}
