namespace EvsaRix.Platform.Interfaces.Analytics
{
    /// <summary>
    /// Remote log lines and device details, resolved through DependencyService.
    /// </summary>
    public interface IBugfenderInstance
    {
        void Log(string e);

        void Log(string tag, string e);

        void SetDeviceString(string key, string value);
    }
}
