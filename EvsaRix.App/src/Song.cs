/*
 * Holds one song's catalogue, songbook-ownership, download and playback details, and derives a
 * media file name from the title when none has been set.
 */
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.Common;
using EvsaRix.Sheetmusic;
using ObsaVia.DTO.SongLibrary;

namespace EvsaRix.App
{
    public class Song
    {
        public string Title { set; get; }
        public bool Downloaded { get; set; }
        public string Description { set; get; }
        public string ID { set; get; }
        public bool IsSongbookOwner { get; set; }
        public string SongbookOwnerID { get; set; }

        private string _songMediaName { get; set; }
        public string SongMediaName
        {
            get
            {
                // When no name was set, or it is empty, the title plus .mid is used, so a title of
                // Song 1 gives Song 1.mid before the cleanup below.
                if (string.IsNullOrEmpty(_songMediaName))
                {
                    _songMediaName = Title + ".mid";
                }
                // This runs on every read and writes the result back, so a name given through the
                // setter stays raw until first read.
                _songMediaName = ValidationHelper.RemoveSpecialCharacters(_songMediaName);
                return _songMediaName;
            }
            set
            {
                _songMediaName = value;
            }
        }
        public bool IsDefault { get; set; }
        public string SongBookID { get; set; }
        public string SongBookName { get; set; }

        public int songListCount { get; set; } // This is when you play multiple song objects.

        public WizzardSession WizzardSession { get; set; }
        public SongState State { get; set; }
        public bool HasPartSpecificMidis { get; set; }
        public string PraisechartsDownloadUrl { get; set; }
    }

}
