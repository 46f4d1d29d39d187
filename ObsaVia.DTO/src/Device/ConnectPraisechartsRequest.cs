/*
 * Empty request posted to the connect endpoint; its reply is ConnectPraisechartsResponse.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Account/ConnectPraisecharts", typeof(ConnectPraisechartsResponse))]
    public class ConnectPraisechartsRequest : Message
    {
    }
}
