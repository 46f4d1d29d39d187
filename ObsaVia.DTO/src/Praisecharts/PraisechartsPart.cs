using System.Collections.Generic;

namespace ObsaVia.DTO.Praisecharts
{
    /// <summary>
    /// name looks like "EvsaRix (Soprano)".
    /// </summary>
    public class PraisechartsPart
    {
        public string name { get; set; }
        public string sku { get; set; }
        public List<PraisechartsKey> keys { get; set; }
    }
}
