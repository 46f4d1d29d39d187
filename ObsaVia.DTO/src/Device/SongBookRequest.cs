namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Email is null in trial mode.
    /// </summary>
    [ApiCall(true, "/api/Songbooks/MySongbooks", typeof(SongBookResponse))]
    public class SongBookRequest : Message
    {
        public string Email { get; set; }
    }
}
