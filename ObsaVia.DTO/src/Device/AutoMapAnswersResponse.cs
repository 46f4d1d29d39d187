/*
 * Reply to AutoMapAnswersRequest; XmlSuccess is a separate outcome flag beside the base Success.
 */
namespace ObsaVia.DTO.Device
{
    public class AutoMapAnswersResponse : Message
    {
        public bool XmlSuccess { get; set; }
    }
}
