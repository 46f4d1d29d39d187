/*
 * Authenticated request that deletes the account of Email; DeleteUserAccountResponse reports the
 * outcome.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Account/DeleteUserAccount", typeof(DeleteUserAccountResponse))]
    public class DeleteUserAccountRequest : Message
    {
        public string Email { get; set; }
    }
}
