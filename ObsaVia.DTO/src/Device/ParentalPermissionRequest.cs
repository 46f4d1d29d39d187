/*
 * Asks for parental permission, linking a child's email to a parent's email; the birth date is a
 * plain string.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(false, "/api/Account/ParentalPermission", typeof(ParentalPermissionResponse))]
    public class ParentalPermissionRequest : Message
    {
        public string ChildEmail { get; set; }
        public string ParentEmail { get; set; }
        public string DateOfBirth { get; set; }
    }
}
