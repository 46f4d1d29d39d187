namespace ObsaVia.DTO.Praisecharts
{
    /// <summary>
    /// md is the medium-size cover.
    /// </summary>
    public class PraisechartsAlbumImages
    {
        public PraisechartsImage md { get; set; }
    }
}
