using logi.hidppio;
using OnboardMemoryManager.Models;
using System.Linq;
using Xunit;

namespace OnboardMemoryManager.Tests
{
    public class ProfileDirectoryTests
    {
        private static ProfileDirectory Read(Feature8100 f8100)
        {
            return new ProfileDirectory(f8100.GetOnboardProfilesInfo().Result, f8100.ReadProfileDirectory().Result.values.ToList());
        }

        // Disabling a profile and enabling a padding slot, written to the device and read back.
        [Fact]
        public void EditedDirectoryReadsBackFromDevice()
        {
            Feature8100 f8100 = new Feature8100();
            ProfileDirectory directory = Read(f8100);
            directory[1].Enabled = false;
            directory[3].Enabled = true;
            directory.Validate();
            f8100.WriteProfileDirectory(directory.GetDirectory().ToList()).Wait();

            ProfileDirectory readBack = Read(f8100);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, readBack.Select(e => e.Sector));
            Assert.Equal(new[] { true, false, true, true, false }, readBack.Select(e => e.Enabled));
            Assert.Equal(new[] { false, false, false, false, true }, readBack.Select(e => e.Virtual));
        }
    }
}
