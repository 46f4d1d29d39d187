/*
 * Reply to the connect request: a success flag plus an OAuth URL.
 */
namespace ObsaVia.DTO.Device
{
    public class ConnectPraisechartsResponse : Message
    {
        public bool Update_Success { get; set; }
        public string Oauth_Url { get; set; }
    }
}
