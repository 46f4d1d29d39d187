/*
 * Authenticated request for the account details of Email, answered by AccountResponse.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Account/GetAccountInfo", typeof(AccountResponse))]
    public class AccountRequest : Message
    {
        public string Email { get; set; }
    }
}
