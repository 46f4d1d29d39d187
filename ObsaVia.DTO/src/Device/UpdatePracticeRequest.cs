/*
 * Updates the practice session named by PracticeId, sending only its two nullable end values;
 * answered by PracticeResponse.
 */
using System;

namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Practice/UpdatePractice", typeof(PracticeResponse))]
    public class UpdatePracticeRequest : Message
    {
        public int PracticeId { get; set; }
        public DateTime? EndAt { get; set; }
        public float? SongEndAt { get; set; }
    }
}
