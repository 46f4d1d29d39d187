namespace EvsaRix.Models.Constants
{
    /// <summary>
    /// Platform a push-notification token is registered for.
    /// </summary>
    public enum Platform
    {
        Mobile
    }
}
