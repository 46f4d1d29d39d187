/*
 * Details node of PraisechartsItem: the title plus nested artists and album objects.
 */
namespace ObsaVia.DTO.Praisecharts
{
    public class PraisechartsDetails
    {
        public string title { get; set; }
        public PraisechartsArtists artists { get; set; }
        public PraisechartsAlbum album { get; set; }
    }
}
