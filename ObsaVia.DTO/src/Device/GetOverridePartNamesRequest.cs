namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Not authenticated: trial users read them too.
    /// </summary>
    [ApiCall(false, "/api/SongLibrary/GetOverridePartNames", typeof(OverridePartNamesReponse))]
    public class GetOverridePartNamesRequest : Message
    {
        public string SongId { get; set; }
        public string Email { get; set; }
    }
}
