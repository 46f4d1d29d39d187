/*
 * Reply to the shared-with-me request, wrapping a single PraisechartsShareDTO.
 */
using ObsaVia.DTO.Praisecharts;

namespace ObsaVia.DTO.Device
{
    public class PraisechartsSharedWithMeResponse : Message, Offlineable
    {
        public PraisechartsShareDTO SharedWithMe { get; set; }
    }
}
