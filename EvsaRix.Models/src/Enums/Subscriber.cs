namespace EvsaRix.Models.Enums
{
    /// <summary>
    /// Store identifier of the subscriber's device, compared as an int; Android matches Store.GOOGLE.
    /// </summary>
    public enum Subscriber
    {
        Android = 0
    }
}
