/*
 * Empty request to the disconnect endpoint; answered by DisconnectPraisechartsResponse.
 */
using ObsaVia.DTO;

namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Account/DisconnectPraisecharts", typeof(DisconnectPraisechartsResponse))]
    public class DisconnectPraisechartsRequest : Message
    {
    }
}
