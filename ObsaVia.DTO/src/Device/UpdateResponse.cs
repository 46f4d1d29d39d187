/*
 * Reply to UpdateRequest, echoing the first and last name with a success flag.
 */
namespace ObsaVia.DTO.Device
{
    public class UpdateResponse : Message
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool Update_Success { get; set; }
    }
}
