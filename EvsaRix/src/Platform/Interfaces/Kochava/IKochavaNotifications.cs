namespace EvsaRix.Platform.Interfaces.Kochava
{
    /// <summary>
    /// Hands the push token to Kochava, resolved through DependencyService.
    /// </summary>
    public interface IKochavaNotifications
    {
        void SetDeviceToken(string token);
    }
}
