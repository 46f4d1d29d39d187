/*
 * Pairs a PraisechartsItem with the email it was shared from.
 */
using ObsaVia.DTO.Praisecharts;

namespace ObsaVia.DTO.Device
{
    public class PraisechartsSongDTO
    {
        public PraisechartsItem Item { get; set; }
        public string SharedFromEmail { get; set; }
    }
}
