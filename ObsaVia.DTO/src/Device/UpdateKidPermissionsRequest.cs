namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Email is the child's username.
    /// </summary>
    [ApiCall(true, "/api/Account/UpdateKidPermissions", typeof(UpdateKidPermissionsResponse))]
    public class UpdateKidPermissionsRequest : Message
    {
        public string Email { get; set; }
        public bool PushNotificationsEnabled { get; set; }
    }
}
