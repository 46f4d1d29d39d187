/*
 * A request with no fields fetches the terms, and its response carries them as one string.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(false, "/api/Account/GetTermsAndConditions", typeof(TermsResponse))]
    public class TermsRequest : Message
    {
    }

    public class TermsResponse : Message, Offlineable
    {
        public string TermsAndConditions { get; set; }
    }
}
