namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Not authenticated: trial users practise the default songs.
    /// </summary>
    [ApiCall(false, "/api/SongLibrary/SongInfo", typeof(SongInfoResponse))]
    public class SongInfoRequest : Message
    {
        public string SongLibraryId { get; set; }
        public string FileName { get; set; }
        public string PartIndex { get; set; }
    }
}
