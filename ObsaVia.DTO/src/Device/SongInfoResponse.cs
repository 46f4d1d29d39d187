namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// FileString is the base64 MIDI file; also the reply to PraisechartsDownloadRequest.
    /// </summary>
    public class SongInfoResponse : Message
    {
        public string FileString { get; set; }
    }
}
