/*
 * Reply to the sharing-with-others request, wrapping a single PraisechartsShareDTO.
 */
using ObsaVia.DTO.Praisecharts;

namespace ObsaVia.DTO.Device
{
    public class PraisechartsSharingWithOthersResponse : Message, Offlineable
    {
        public PraisechartsShareDTO SharingWithOthers { get; set; }
    }
}
