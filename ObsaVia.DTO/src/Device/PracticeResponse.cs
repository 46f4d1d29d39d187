/*
 * Practice session returned by both the create and the update request. It holds the create fields
 * plus PracticeId, which UpdatePracticeRequest uses to address the session, and UserId.
 */
using System;

namespace ObsaVia.DTO.Device
{
    public class PracticeResponse : Message
    {
        public int PracticeId { get; set; }
        public string UserId { get; set; }
        public int SongLibraryId { get; set; }
        public int? SongbookId { get; set; }
        public int? PartId { get; set; }
        public string PartName { get; set; }
        public DateTime StartAt { get; set; }
        public DateTime? EndAt { get; set; }
        public float SongStartAt { get; set; }
        public float? SongEndAt { get; set; }
        public bool IsRecording { get; set; }
    }
}
