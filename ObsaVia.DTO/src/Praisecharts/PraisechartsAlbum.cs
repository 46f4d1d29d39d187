/*
 * Album node of PraisechartsDetails; it holds nothing but the images set.
 */
namespace ObsaVia.DTO.Praisecharts
{
    public class PraisechartsAlbum
    {
        public PraisechartsAlbumImages images { get; set; }
    }
}
