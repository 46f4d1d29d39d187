/*
 * Sends a user's email and an acceptance flag; the response reports success in a single flag.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/Account/AcceptTerms", typeof(TermsAcceptedResponse))]
    public class TermsAcceptedRequest : Message
    {
        public string Email { get; set; }
        public bool TermsAccepted { get; set; }
    }

    public class TermsAcceptedResponse : Message
    {
        public bool TermsAccepted_Success { get; set; }
    }
}
