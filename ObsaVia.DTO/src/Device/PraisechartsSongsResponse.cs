/*
 * Reply to the songs request. Owned and public items come in separate lists, and an IsConnected
 * flag comes alongside them.
 */
using ObsaVia.DTO.Praisecharts;
using System.Collections.Generic;

namespace ObsaVia.DTO.Device
{
    public class PraisechartsSongsResponse : Message, Offlineable
    {
        public List<PraisechartsItem> PraisechartsOwnedItems { get; set; }
        public List<PraisechartsItem> PraisechartsPublicItems { get; set; }
        public bool IsConnected { get; set; }
    }
}
