/*
 * Carries an email address and id, plus an error message field.
 */
namespace ObsaVia.DTO.Account
{
    public class KidEmailDTO
    {
        public string Email { get; set; }
        public string Id { get; set; }

        public string ErrorMessage { get; set; }
    }
}
