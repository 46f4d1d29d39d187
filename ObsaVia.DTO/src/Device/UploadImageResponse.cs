namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// MidiData travels as base64 in the JSON body.
    /// </summary>
    public class UploadImageResponse : Message
    {
        public bool MidiSuccess { get; set; }
        public byte[] MidiData { get; set; }
    }
}
