/*
 * Unauthenticated request asking whether the account for Email belongs to a minor.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(false, "/api/Account/IsMinor", typeof(IsMinorResponse))]
    public class IsMinorRequest : Message
    {
        public string Email { get; set; }
    }
}
