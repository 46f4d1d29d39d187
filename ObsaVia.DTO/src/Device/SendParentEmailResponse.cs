namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// The caller reads the base Success flag.
    /// </summary>
    public class SendParentEmailResponse : Message
    {
    }
}
