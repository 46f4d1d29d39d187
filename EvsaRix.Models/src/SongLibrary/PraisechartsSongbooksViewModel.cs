/*
 * Carries the PraiseCharts content shared with the user as one DTO, alongside a list of error
 * messages.
 */
using ObsaVia.DTO.Praisecharts;
using System.Collections.Generic;

namespace EvsaRix.Models.SongLibrary
{
    public class PraisechartsSongbooksViewModel
    {
        public PraisechartsShareDTO SharedWithMe { get; set; }
        public List<string> ErrorMessage { get; set; }
    }
}
