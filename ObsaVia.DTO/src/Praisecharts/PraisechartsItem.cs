using System.Collections.Generic;

namespace ObsaVia.DTO.Praisecharts
{
    /// <summary>
    /// A PraiseCharts catalogue song. The lower-case member names are the JSON names the app reads.
    /// </summary>
    public class PraisechartsItem
    {
        public int id { get; set; }
        public PraisechartsDetails details { get; set; }
        public List<PraisechartsProduct> products { get; set; }
    }
}
