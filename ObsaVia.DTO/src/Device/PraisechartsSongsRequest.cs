/*
 * Asks for songs, passing an owner email; answered by PraisechartsSongsResponse.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Songbooks/Praisecharts", typeof(PraisechartsSongsResponse))]
    public class PraisechartsSongsRequest : Message
    {
        public string OwnerEmail { get; set; }
    }
}
