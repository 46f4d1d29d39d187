/*
 * Response carrying a single response code as a string.
 */
namespace ObsaVia.DTO.Device
{
    public class ZendeskResponse : Message
    {
        public string responseCode { get; set; }

    }
}
