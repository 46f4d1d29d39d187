/*
 * Reply to the disconnect request, reporting only whether the update succeeded.
 */
using ObsaVia.DTO.Praisecharts;

namespace ObsaVia.DTO.Device
{
    public class DisconnectPraisechartsResponse : Message
    {
        public bool Update_Success { get; set; }
    }
}
