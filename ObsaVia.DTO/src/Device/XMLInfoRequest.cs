/*
 * Asks /api/SongLibrary/XMLInfo about the entry LibraryId; XMLInfoResponse is the reply type.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/SongLibrary/XMLInfo", typeof(XMLInfoResponse))]
    public class XMLInfoRequest : Message
    {
        public string LibraryId { get; set; }
        public string Email { get; set; }
    }
}
