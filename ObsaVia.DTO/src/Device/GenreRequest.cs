namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Carries no fields.
    /// </summary>
    [ApiCall(false, "/api/SongLibrary/Genres", typeof(GenreResponse))]
    public class GenreRequest : Message
    {
    }
}
