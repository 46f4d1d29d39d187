/*
 * Checks the app's opening screen: the walkthrough with its Get Started and LOG IN buttons, and
 * the popup shown when Get Started is tapped while the backend is stopped.
 */
using Xunit;

namespace EvsaRix.Tests
{
    public class StartTests : PhoneTest
    {
        public StartTests(PhoneFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void StartShowsWalkthroughWithGetStarted()
        {
            Assert.StartsWith("=== Walkthrough ===", Screen);
            Assert.Contains("\"Get Started\"", Screen);
            Assert.Contains("\"LOG IN\"", Screen);
        }

        [Fact]
        public void GetStartedWithoutBackendShowsInternetPopup()
        {
            // Get Started is expected to need the backend, so stopping it first should bring up
            // the internet popup instead of moving on.
            Fixture.StopBackend();
            var screen = Tap("Get Started");
            Assert.StartsWith("=== UniversalPopup ===", screen);
            Assert.Contains("Internet connection required.", screen);

            // Dismissing the popup with OK should return to the walkthrough.
            Assert.StartsWith("=== Walkthrough ===", Tap("OK"));
        }
    }
}
