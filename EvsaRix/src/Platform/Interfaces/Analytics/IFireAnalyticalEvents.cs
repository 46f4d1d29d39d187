using System.Collections.Generic;

namespace EvsaRix.Platform.Interfaces.Analytics
{
    /// <summary>
    /// Analytics events and user properties, resolved through DependencyService.
    /// </summary>
    public interface IFireAnalyticalEvents
    {
        void LogEvent(string eventId);

        void LogEvent(string eventId, string paramName, string value);

        void LogEvent(string eventId, IDictionary<string, string> parameters);

        void SetUserProperty(string userProperty, string value);
    }
}
