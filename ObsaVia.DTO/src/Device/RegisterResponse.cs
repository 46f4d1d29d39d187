namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Success is judged by Errors alone.
    /// </summary>
    public class RegisterResponse : Message
    {
    }
}
