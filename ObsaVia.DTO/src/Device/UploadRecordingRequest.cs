namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// FileBytes travels as base64 in the JSON body.
    /// </summary>
    [ApiCall(true, "/api/Practice/UploadRecording", typeof(UploadRecordingResponse))]
    public class UploadRecordingRequest : Message
    {
        public byte[] FileBytes { get; set; }
        public string SongName { get; set; }
        public string Email { get; set; }
    }
}
