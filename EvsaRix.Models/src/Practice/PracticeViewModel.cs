/*
 * Holds one practice session's data. It links to a song library entry and, optionally, to a
 * songbook and a part, and records both wall-clock times and positions within the song.
 */
using System;

namespace EvsaRix.Models.Practice
{
    public class PracticeViewModel
    {
        public int PracticeId { get; set; }
        public int SongLibraryId { get; set; }
        public int? SongbookId { get; set; }
        public int? PartId { get; set; }
        public string PartName { get; set; }
        public DateTime StartAt { get; set; }
        public DateTime? EndAt { get; set; }
        /// <summary>
        /// A float position within the song, separate from the DateTime StartAt wall-clock time.
        /// </summary>
        public float SongStartAt { get; set; }
        public float? SongEndAt { get; set; }
        public bool IsRecording { get; set; }
    }
}
