/*
 * Song summary whose string ID serves as the RecentlyPractised key; DatePlayed is non-nullable, so
 * an unset value reads DateTime.MinValue.
 */
using ObsaVia.DTO.Songbook;
using System;

namespace EvsaRix.Models.SongLibrary
{
    public class SongViewModel 
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public Boolean Downloaded { get; set; }
        public String ID { get; set; }
        public string ImageFileName { get; set; }
        public string UserId { get; set; }
        public string SongMediaName { get; set; }
        public DateTime DatePlayed { get; set; }
        public bool IsSongbookOwner { get; set; }
        public String SongbookOwnerID { get; set; }
    }
}
