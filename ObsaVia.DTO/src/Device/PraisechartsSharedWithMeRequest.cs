/*
 * Empty request to the shared-with-me endpoint; answered by PraisechartsSharedWithMeResponse.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Songbooks/Praisecharts/SharedWithMe", typeof(PraisechartsSharedWithMeResponse))]
    public class PraisechartsSharedWithMeRequest : Message
    {
    }
}
