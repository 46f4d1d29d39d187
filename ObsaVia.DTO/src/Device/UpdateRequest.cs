namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// CurrentEmail finds the user; a Password of ten asterisks means unchanged.
    /// </summary>
    [ApiCall(true, "/api/Account/UpdateAccount", typeof(UpdateResponse))]
    public class UpdateRequest : Message
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DateOfBirth { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string CurrentEmail { get; set; }
    }
}
