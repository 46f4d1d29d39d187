/*
 * Authenticated request that accepts or declines songbook SongBookId for UserId; the reply lists
 * songbooks.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Songbooks/AcceptDecline", typeof(AcceptDeclineSongBookResponse))]
    public class AcceptDeclineSongBookRequest : Message
    {
        public int SongBookId { get; set; }
        public bool IsAccepted { get; set; }
        public string UserId { get; set; }
    }
}
