/*
 * Authenticated request for the AutoMap questions of library song LibraryId, answered by
 * AutoMapQuestionResponse.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/SongLibrary/AutoMapQuestions", typeof(AutoMapQuestionResponse))]
    public class AutoMapQuestionRequest : Message
    {
        public string LibraryId { get; set; }
        public string Email { get; set; }
    }
}
