namespace ObsaVia.DTO.Praisecharts
{
    /// <summary>
    /// can_download is true once the user owns the product.
    /// </summary>
    public class PraisechartsPermissions
    {
        public bool can_download { get; set; }
    }
}
