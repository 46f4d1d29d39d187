/*
 * Authenticated request that sends the AutoMap answers for library song LibraryId;
 * AutoMapAnswersResponse carries the outcome.
 */
using ObsaVia.DTO.AutoMap;

namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/SongLibrary/AutoMapAnswers", typeof(AutoMapAnswersResponse))]
    public class AutoMapAnswersRequest : Message
    {
        public string LibraryId { get; set; }
        public string Email { get; set; }
        public AutoMapAnswersDTO Answers { get; set; }
    }
}
