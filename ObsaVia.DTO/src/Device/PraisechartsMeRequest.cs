/*
 * Empty request to the Me endpoint, answered by PraisechartsMeResponse.
 */
using ObsaVia.DTO.Device;

namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Songbooks/Praisecharts/Me", typeof(PraisechartsMeResponse))]
    public class PraisechartsMeRequest : Message
    {
    }
}
