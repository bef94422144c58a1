/*
 * Checks how a HIDProfile built over the simulated onboard-profiles feature gets its title and its
 * enabled flag. The enabled flag is read from and written back to the shared ProfileDirectory
 * entry.
 */
using System.Linq;
using logi.hidppio;
using logi.hidppio.onboard_profiles;
using OnboardMemoryManager.Models;
using Xunit;

namespace OnboardMemoryManager.Tests
{
    public class JobsTests
    {
        /// <summary>
        /// One simulated feature serves every test. Each Directory() call builds a fresh
        /// ProfileDirectory from it, blocking on the async results.
        /// </summary>
        private static readonly Feature8100 F8100 = new Feature8100();

        private static Models.ProfileDirectory Directory() =>
            new Models.ProfileDirectory(F8100.GetOnboardProfilesInfo().Result, F8100.ReadProfileDirectory().Result.values.ToList());

        /// <summary>
        /// Each profile gets its own simulated mouse, wrapped in a HIDDevice with a new
        /// cancellation source.
        /// </summary>
        private static HIDProfile Profile(OnboardProfileDirectoryEntry entry, OnboardProfile data) =>
            new HIDProfile(new HIDDevice(SimulatedDevices.CreateMouse("m", 0xC5A0, 0, "Mouse"), new System.Threading.CancellationTokenSource()), entry, data);

        // J7: a profile is listed under its stored name, or numbered by its directory position.
        [Theory]
        [InlineData(1, "Aim", "Aim")]
        [InlineData(3, "PROFILE_NAME_DEFAULT", "Profile 3")]
        [InlineData(4, " ", "Profile 4")]
        public void ProfileIsTitledByItsNameOrItsDirectoryPosition(int index, string name, string title)
        {
            OnboardProfile data = F8100.GetDefaultProfile();
            data.SetProfileName(name);

            // Directory positions are one-based in the title but zero-based in the indexer, hence
            // index - 1. The default-name marker and a blank name both fall back to "Profile N".
            Assert.Equal(title, Profile(Directory()[index - 1], data).Title);
        }

        // J8: a profile starts with its directory flag, and toggling it changes the directory.
        [Fact]
        public void ProfileEnabledFollowsItsDirectoryEntryBothWays()
        {
            Models.ProfileDirectory directory = Directory();

            HIDProfile enabled = Profile(directory[0], F8100.GetProfile(1));
            Assert.True(enabled.Enabled);
            // The fifth entry of the simulated directory starts disabled, and reading either flag
            // must leave the directory unmodified.
            Assert.False(Profile(directory[4], F8100.GetDefaultProfile()).Enabled);
            Assert.False(directory.IsModified);

            enabled.Enabled = false;
            Assert.True(directory.IsModified);
            // Turning the profile off is written through to directory[0], so the export shows
            // three entries with only the first changed.
            Assert.Equal(new[] { false, true, true }, directory.GetDirectory().Select(e => e.enabled));
        }
    }
}
