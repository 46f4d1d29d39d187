namespace EvsaRix.Platform.Interfaces.Notifications
{
    /// <summary>
    /// The device's notification permission, resolved through DependencyService.
    /// </summary>
    public interface INotificationsInterface
    {
        bool registeredForNotifications();
    }
}
