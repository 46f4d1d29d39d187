/*
 * Reply to TempoUpdateRequest; XmlSuccess is a separate outcome flag beside the base Success.
 */
namespace ObsaVia.DTO.Device
{
    public class TempoUpdateResponse : Message
    {
        public bool XmlSuccess { get; set; }
    }
}
