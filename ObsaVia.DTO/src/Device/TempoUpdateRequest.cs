namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// NewTempo is in BeatUnit notes per minute, e.g. "quarter".
    /// </summary>
    [ApiCall(true, "/api/SongLibrary/UpdateTempo", typeof(TempoUpdateResponse))]
    public class TempoUpdateRequest : Message
    {
        public string LibraryId { get; set; }
        public string Email { get; set; }
        public int NewTempo { get; set; }
        public string BeatUnit { get; set; }
    }
}
