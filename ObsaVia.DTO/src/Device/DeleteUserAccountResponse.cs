/*
 * Reply to DeleteUserAccountRequest; DeleteSuccess tells whether the account was deleted.
 */
namespace ObsaVia.DTO.Device
{
    public class DeleteUserAccountResponse : Message
    {
        public bool DeleteSuccess { get; set; }
    }
}
