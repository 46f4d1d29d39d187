/*
 * Holds descriptive and ownership data for one songbook as it moves between screens; it does no
 * validation.
 */
namespace EvsaRix.App.ViewModels
{
    public class SongBookViewModel
    {
        public string SongbookID { get; set; }
        public string SongbookName { get; set; }
        public string SongNameForPhoto { get; set; }
        public int UploadSongBPM { get; set; }
        public string CreatedByID { get; set; }
        public string Owner { get; set; }
        public string SharedMessage { get; set; }
        /// <summary>
        /// SongCount, IsAccepted and IsDefault stay zero or false until they are set.
        /// </summary>
        public int SongCount { get; set; } = 0;
        public bool IsAccepted { get; set; } = false;
        public bool IsDefault { get; set; } = false;
        public int ConvertedID { get; set; }
        public bool IsSongbookOwner { get; set; }
        public string SongbookOwnerID { get; set; }
    }
}
