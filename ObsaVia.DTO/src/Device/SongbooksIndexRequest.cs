namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Not authenticated: the default songbooks are shown in trial mode.
    /// </summary>
    [ApiCall(false, "/api/Songbooks/Index", typeof(SongbooksIndexResponse))]
    public class SongbooksIndexRequest : Message
    {
        public bool IsDefault { get; set; }
    }
}
