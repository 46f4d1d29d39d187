/*
 * Authenticated request that removes songbook SongBookId for Email; here the id is a string.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Songbooks/RemoveSongbook", typeof(RemoveSongBookResponse))]
    public class RemoveSongBookRequest : Message
    {
        public string Email { get; set; }
        public string SongBookId { get; set; }
    }
}
