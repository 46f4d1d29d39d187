// Stand-in for the Bugfender SDK: writes each log line and device detail to the console log.
using System;

namespace Bugfender.Sdk
{
    public class BugfenderBinding
    {
        public static BugfenderBinding Instance { get; } = new BugfenderBinding();

        public void WriteLine(string line) => Console.Error.WriteLine($"[bugfender] {line}");

        public void Info(string tag, string text) => Console.Error.WriteLine($"[bugfender] I {tag}: {text}");

        public void SetDeviceString(string key, string value) => Console.Error.WriteLine($"[bugfender] device {key}={value}");
    }
}
