using logi.hidppio;
using OnboardMemoryManager.Models;
using System;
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

        // A blank directory is padded with disabled virtual slots, and exports nothing.
        [Fact]
        public void BlankDirectoryIsPaddedAndExportsNothing()
        {
            ProfileDirectory directory = Read(new Feature8100(3, 8, 1, 0));
            Assert.Equal(new[] { 1, 2, 3 }, directory.Select(e => e.Sector));
            Assert.All(directory, e => Assert.True(e.Virtual && !e.Enabled));
            Assert.Empty(directory.GetDirectory());
        }

        [Theory]
        [InlineData(0, true, "Sector address cannot point to directory")]
        [InlineData(4, true, "Sector address out of range")]
        [InlineData(2, false, "At least one profile must be enabled")]
        public void ValidateRejects(int sector, bool enabled, string message)
        {
            Feature8100 f8100 = new Feature8100(2, 4, 0, 1);
            ProfileDirectory directory = Read(f8100);
            directory[0].Enabled = enabled;
            directory[1].Sector = sector;
            Exception e = Assert.Throws<Exception>(() => directory.Validate());
            Assert.Equal(message, e.Message);
        }
    }
}
