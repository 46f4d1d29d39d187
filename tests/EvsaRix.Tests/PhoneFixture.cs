using System;
using System.IO;
using PhoneHost;
using Xunit;

namespace EvsaRix.Tests
{
    /// <summary>
    /// One phone for all tests: the app keeps static state (the engine, the popup stack, the
    /// platform services), as it does on a real phone.
    /// </summary>
    public class PhoneFixture
    {
        public Phone Phone { get; }

        public PhoneFixture()
        {
            var home = Path.Combine(Path.GetTempPath(), "evsarix-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            // Nothing listens on port 9 of this machine: the backend is unreachable.
            Environment.SetEnvironmentVariable("EVSARIX_API", "http://127.0.0.1:9");
            Phone = Phone.Start();
        }
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }
}
