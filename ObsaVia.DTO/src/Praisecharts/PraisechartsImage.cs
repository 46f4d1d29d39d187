/*
 * One image in PraisechartsAlbumImages, known only by its url string.
 */
namespace ObsaVia.DTO.Praisecharts
{
    public class PraisechartsImage
    {
        public string url { get; set; }
    }
}
