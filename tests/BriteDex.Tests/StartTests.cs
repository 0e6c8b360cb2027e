using Xunit;

namespace BriteDex.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheMapWithItsMarkers()
        {
            var phone = PhoneStart.Run();
            var screen = phone.Do("screen");
            Assert.Contains("== TrafficPage", screen);
            Assert.Contains("icon pin_info", screen);
        }

        [Fact]
        public void StartsAgainInItalian()
        {
            var phone = PhoneStart.Run("it-IT");
            var screen = phone.Do("screen");
            Assert.Contains("== TrafficPage", screen);
        }
    }
}
