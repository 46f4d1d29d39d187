namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Marker: a response of this type is kept and served when the server cannot be reached.
    /// </summary>
    public interface Offlineable
    {
    }
}
