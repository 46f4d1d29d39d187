// Stand-in for Microsoft.AppCenter's Crashes and Analytics: what they are given is written to the
// console log (standard error).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            var text = "[AppCenter] error: " + (exception?.ToString() ?? "(no exception)");
            if (properties != null && properties.Count > 0)
            {
                text += Environment.NewLine + "  properties: " + string.Join(", ", properties.Select(e => e.Key + "=" + e.Value));
            }
            if (attachments != null && attachments.Length > 0)
            {
                text += Environment.NewLine + "  attachments: " + attachments.Length;
            }
            Console.Error.WriteLine(text);
        }
    }

    /// <summary>
    /// Empty here, unlike App Center's ErrorAttachmentLog, which carries text or binary content;
    /// only the number of attachments reaches the log.
    /// </summary>
    public class ErrorAttachmentLog
    {
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties)
        {
            var text = "[AppCenter] event: " + name;
            if (properties != null && properties.Count > 0)
            {
                text += " (" + string.Join(", ", properties.Select(e => e.Key + "=" + e.Value)) + ")";
            }
            Console.Error.WriteLine(text);
        }
    }
}
