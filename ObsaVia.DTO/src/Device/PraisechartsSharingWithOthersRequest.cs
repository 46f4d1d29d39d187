/*
 * Empty request to the sharing-with-others endpoint; answered by
 * PraisechartsSharingWithOthersResponse.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Songbooks/Praisecharts/SharingWithOthers", typeof(PraisechartsSharingWithOthersResponse))]
    public class PraisechartsSharingWithOthersRequest : Message
    {
    }
}
