/*
 * Body for creating a practice session. The endpoint answers with PracticeResponse, which returns
 * these same fields plus PracticeId and UserId.
 */
using System;

namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Practice/Practice", typeof(PracticeResponse))]
    public class CreatePracticeRequest : Message
    {
        public int SongLibraryId { get; set; }
        public int? SongbookId { get; set; }
        public int? PartId { get; set; }
        public string PartName { get; set; }
        public DateTime StartAt { get; set; }
        /// <summary>
        /// End values are nullable while start values are not, so a session can be created open and
        /// given its end later through UpdatePracticeRequest.
        /// </summary>
        public DateTime? EndAt { get; set; }
        public float SongStartAt { get; set; }
        public float? SongEndAt { get; set; }
        public bool IsRecording { get; set; }
    }
}
