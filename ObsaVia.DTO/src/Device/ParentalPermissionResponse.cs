/*
 * Empty reply for the parental permission request.
 */
namespace ObsaVia.DTO.Device
{
    public class ParentalPermissionResponse : Message
    {
    }
}
