namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Not authenticated: default songbooks are opened in trial mode.
    /// </summary>
    [ApiCall(false, "/api/Songbooks/SongbookSongs", typeof(SongBookSongsResponse))]
    public class SongBookSongsRequest : Message
    {
        public string Email { get; set; }
        public string SongBookId { get; set; }
    }
}
