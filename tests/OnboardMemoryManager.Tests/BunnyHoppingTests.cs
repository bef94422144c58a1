/*
 * Pins the helper's rules for the jump-timing timeout byte: which values mean off, and how it
 * converts to and from milliseconds.
 */
using OnboardMemoryManager.Helpers;
using Xunit;

namespace OnboardMemoryManager.Tests
{
    public class BunnyHoppingTests
    {
        [Theory]
        [InlineData(0, false)]
        [InlineData(0xFF, false)]
        [InlineData(1, true)]
        public void ZeroAndFFMeanOff(byte timeout, bool enabled)
        {
            Assert.Equal(enabled, BunnyHoppingHelper.IsBunnyHoppingEnabled(timeout));
        }

        [Fact]
        public void TimeoutConvertsIn10MsSteps()
        {
            Assert.Equal(1230u, BunnyHoppingHelper.ConvertTimeoutToMs(123));
            // 1234 ms gives 123, so the leftover 4 ms is dropped.
            Assert.Equal(123, BunnyHoppingHelper.ConvertTimeoutToByte(1234));
            // 1250 gives 1300, so an exact half rounds up rather than to the even hundred.
            Assert.Equal(1300, BunnyHoppingHelper.RoundToNearestHundred(1250));
        }
    }
}
