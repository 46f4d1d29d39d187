/*
 * Empty reply to UploadRecordingRequest; only the inherited Message fields come back.
 */
namespace ObsaVia.DTO.Device
{
    public class UploadRecordingResponse : Message
    {
    }
}
