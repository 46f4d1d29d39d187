/*
 * Carries PraiseCharts items in two lists, owned and public, along with a connection flag and a
 * list of error messages.
 */
using ObsaVia.DTO.Praisecharts;
using System.Collections.Generic;

namespace EvsaRix.Models.SongLibrary
{
    public class PraisechartsSongsViewModel
    {
        public List<PraisechartsItem> PraisechartsOwnedItems { get; set; }
        public List<PraisechartsItem> PraisechartsPublicItems { get; set; }
        public bool IsConnected { get; set; }
        public List<string> ErrorMessage { get; set; }
    }
}
