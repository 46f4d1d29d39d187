/*
 * Product in PraisechartsItem.products: sku, permissions, and parts whose keys carry download
 * links.
 */
using System.Collections.Generic;

namespace ObsaVia.DTO.Praisecharts
{
    public class PraisechartsProduct
    {
        public string sku { get; set; }
        public PraisechartsPermissions permissions { get; set; }
        public List<PraisechartsPart> parts { get; set; }
    }
}
