/*
 * Account details returned for AccountRequest; DateOfBirth arrives as a plain string, not a parsed
 * date.
 */
namespace ObsaVia.DTO.Device
{
    public class AccountResponse : Message
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DateOfBirth { get; set; }
        public bool IsSubscribed { get; set; }
    }
}
