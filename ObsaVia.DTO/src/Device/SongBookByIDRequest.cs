namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// SongBookId "-1" stands for My Songbook.
    /// </summary>
    [ApiCall(true, "/api/Songbooks/SongbookByID", typeof(SongBookByIDResponse))]
    public class SongBookByIDRequest : Message
    {
        public string Email { get; set; }
        public string SongBookId { get; set; }
    }
}
