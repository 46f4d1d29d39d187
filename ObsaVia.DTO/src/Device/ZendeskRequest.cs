/*
 * Support message for /api/Account/CreateZendeskTicket, answered by ZendeskResponse; its ApiCall
 * flag is false, unlike the other requests here.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(false, "/api/Account/CreateZendeskTicket", typeof(ZendeskResponse))]
    public class ZendeskRequest : Message
    {
        public string Subject { get; set; }
        public string Description { get; set; }
        public string SenderName { get; set; }
        public string SenderEmail { get; set; }
    }
}
