namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// BlobLocation names a photo already uploaded to the MidiImages container.
    /// </summary>
    [ApiCall(true, "/api/SongLibrary/ScanAndPlayViaBlob", typeof(UploadImageResponse))]
    public class ScanAndPlayBlobRequest : Message
    {
        public string BlobLocation { get; set; }
        public string SongName { get; set; }
        public string Email { get; set; }
        public int InitialTempo { get; set; }
    }
}
