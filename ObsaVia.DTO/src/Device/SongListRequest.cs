/*
 * Authenticated request for the song library list of Email, answered by SongListResponse.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/SongLibrary/SongList", typeof(SongListResponse))]
    public class SongListRequest : Message
    {
        public string Email { get; set; }
    }
}
