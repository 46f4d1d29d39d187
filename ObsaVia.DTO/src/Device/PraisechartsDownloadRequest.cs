/*
 * Asks for a download by URL; the reply is a SongInfoResponse.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Songbooks/Praisecharts/Download", typeof(SongInfoResponse))]
	public class PraisechartsDownloadRequest: Message , Offlineable
    {
        public string downloadUrl { get; set; }
    }
}
