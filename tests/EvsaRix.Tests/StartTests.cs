using Xunit;

namespace EvsaRix.Tests
{
    [Collection("phone")]
    public class StartTests
    {
        readonly PhoneHost.Phone phone;

        public StartTests(PhoneFixture fixture)
        {
            phone = fixture.Phone;
        }

        [Fact]
        public void StartShowsWalkthroughWithGetStarted()
        {
            var screen = phone.Render();
            Assert.StartsWith("=== Walkthrough ===", screen);
            Assert.Contains("\"Get Started\"", screen);
            Assert.Contains("LOG IN", screen);
        }

        [Fact]
        public void GetStartedWithoutBackendShowsInternetPopup()
        {
            phone.Run("tap " + phone.Find("Get Started"));
            var screen = phone.Render();
            Assert.StartsWith("=== UniversalPopup ===", screen);
            Assert.Contains("Internet connection required.", screen);

            phone.Run("tap " + phone.Find("OK"));
            Assert.StartsWith("=== Walkthrough ===", phone.Render());
        }
    }
}
