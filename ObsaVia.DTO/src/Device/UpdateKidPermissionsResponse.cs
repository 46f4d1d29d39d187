/*
 * Empty reply to UpdateKidPermissionsRequest; only the fields inherited from Message come back.
 */
namespace ObsaVia.DTO.Device
{
    public class UpdateKidPermissionsResponse : Message
    {
    }
}
