/*
 * Asks for the standard song list without the bearer token, read into StandardListResponse.
 */
namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Email is optional.
    /// </summary>
    [ApiCall(false, "/api/SongLibrary/StandardList", typeof(StandardListResponse))]
    public class StandardListRequest : Message
    {
        public string Email { get; set; }
    }
}
