/*
 * Reply to XMLInfoRequest; its only own field is the string FileString.
 */
namespace ObsaVia.DTO.Device
{
    public class XMLInfoResponse : Message
    {
        public string FileString { get; set; }
    }
}
