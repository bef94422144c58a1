/*
 * Unit tests for the model layer. They check that a device's connection type follows its handle
 * and that a left/right/all selection over two analog buttons reads and writes the right buttons.
 * They also cover DPI snapping and validity within ranges, migration of report rates in an old
 * profile, padding and validation of the profile directory, and names of media keys. Each test
 * builds its own data, so none depends on another's state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using logi.hidppio;
using logi.hidppio.onboard_profiles;
using OnboardMemoryManager.Helpers;
using OnboardMemoryManager.Models;
using Xunit;

namespace OnboardMemoryManager.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// The resolutions match the AnalogMetadata used by the share-code tests: actuation 40,
        /// rapid trigger 20, haptics 5.
        /// </summary>
        private static readonly Feature1B0C.Capabilities Capabilities = new Feature1B0C.Capabilities
        {
            analog_buttons_bitfield = 0b11, analog_button_level_resolution = 40, rt_sensitivity_resolution = 20, haptics_resolution = 5
        };

        // Left and right differ in every setting.
        private static AnalogButtons Pair()
        {
            var buttons = new ObservableCollection<AnalogButton>
            {
                new AnalogButton { ActuationPoint = 10, RapidTriggerSensitivity = 3, HapticLevel = 1, IsRapidTriggerEnabled = true },
                new AnalogButton { ActuationPoint = 20, RapidTriggerSensitivity = 4, HapticLevel = 2, IsRapidTriggerEnabled = false },
            };
            // AnalogButtons receives a second, cloned set with equal values, so the two lists
            // never share button objects.
            var copies = new ObservableCollection<AnalogButton>();
            foreach (AnalogButton button in buttons)
            {
                copies.Add(button.Clone());
            }
            return new AnalogButtons(Capabilities, buttons, copies);
        }

        [Fact]
        public void DeviceReadsDisconnectedWhileUnpluggedAndItsTransportAgainAfter()
        {
            HidppDevice handle = SimulatedDevices.CreateMouse("m", 0xC5A0, 0, "Mouse");
            var device = new HIDDevice(handle);
            HIDDevice.ConnectionType connected = device.ActiveConnectionType;

            // ActiveConnectionType must follow the handle's IsConnected at each read, not a value
            // captured when the device was built.
            handle.IsConnected = false;
            Assert.Equal(HIDDevice.ConnectionType.DISCONNECTED, device.ActiveConnectionType);
            handle.IsConnected = true;
            Assert.Equal(connected, device.ActiveConnectionType);
        }

        [Fact]
        public void SliderResetReadsWhatTheTargetHeldWhenSaved()
        {
            AnalogButtons pair = Pair();
            // Save records each button's current values as its saved state, so later edits do not
            // move the reset value.
            pair.AnalogButtonsCollection.ToList().ForEach(button => button.Save());
            var selection = new AnalogButtonSelection(pair, AnalogButtonTarget.Right);
            var raised = new List<string>();
            selection.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            selection.ActuationPoint = 30;
            // Writing 30 to Right leaves its saved value at 20.
            Assert.Equal(20, selection.SavedActuationPoint);

            selection.Target = AnalogButtonTarget.Left;
            // Switching to Left reads Left's saved 10 and must raise a change notification so a
            // bound reset control updates.
            Assert.Equal(10, selection.SavedActuationPoint);
            Assert.Contains(nameof(AnalogButtonSelection.SavedActuationPoint), raised);
        }

        [Theory]
        [InlineData(AnalogButtonTarget.Left, 30, 20)]
        [InlineData(AnalogButtonTarget.Right, 10, 30)]
        [InlineData(AnalogButtonTarget.All, 30, 30)]
        public void SelectionWritesOnlyItsTarget(AnalogButtonTarget target, int left, int right)
        {
            AnalogButtons pair = Pair();
            var selection = new AnalogButtonSelection(pair, target);

            // With All, both buttons take 30. With a single target, the other keeps its own 10 or
            // 20.
            selection.ActuationPoint = 30;

            Assert.Equal(left, pair.AnalogButtonsCollection[0].ActuationPoint);
            Assert.Equal(right, pair.AnalogButtonsCollection[1].ActuationPoint);
        }

        [Theory]
        [InlineData(AnalogButtonTarget.All, true)]
        [InlineData(AnalogButtonTarget.Left, false)]
        public void OnlyAllModeReportsDifferingButtonsAsMixed(AnalogButtonTarget target, bool mixed)
        {
            var selection = new AnalogButtonSelection(Pair(), target);

            // Pair differs in every setting, so only All sees two values. A single target always
            // sees one value.
            Assert.Equal(mixed, selection.HasMixedActuationPoint);
            Assert.Equal(mixed, selection.HasMixedRapidTriggerEnabled);
        }

        [Fact]
        public void AllModeReadsTheLastSingleTargetAndRapidTriggerOnlyWhenBothAreOn()
        {
            AnalogButtons pair = Pair();
            var selection = new AnalogButtonSelection(pair, AnalogButtonTarget.Right);
            selection.Target = AnalogButtonTarget.All;

            // All shows Right's 20 because Right was the target before the switch. Rapid trigger
            // reads false because only Left has it on.
            Assert.Equal(20, selection.ActuationPoint);
            Assert.False(selection.IsRapidTriggerEnabled);

            // While mixed, a false write is dropped; true enables both, after which false disables both.
            selection.IsRapidTriggerEnabled = false;
            Assert.True(pair.AnalogButtonsCollection[0].IsRapidTriggerEnabled);
            // After true, both buttons are on and no longer mixed, so the following false reaches
            // both.
            selection.IsRapidTriggerEnabled = true;
            selection.IsRapidTriggerEnabled = false;
            Assert.False(pair.AnalogButtonsCollection[0].IsRapidTriggerEnabled || pair.AnalogButtonsCollection[1].IsRapidTriggerEnabled);
        }

        /// <summary>
        /// X runs from 100 to 1000 in steps of 50; Y runs from 200 to 400 in steps of 100.
        /// </summary>
        private static DPI Ranged() => new DPI
        {
            SupportedDPIRange = new ReadOnlyCollection<DPIRange>(new[] { new DPIRange(100, 1000, 50) }),
            SupportedDPIRangeY = new ReadOnlyCollection<DPIRange>(new[] { new DPIRange(200, 400, 100) }),
        };

        [Theory]
        [InlineData(260, false, 250)]
        [InlineData(1234, false, 1000)]
        [InlineData(40, false, 100)]
        [InlineData(260, true, 300)]
        public void DpiSnapsToTheStepAndClampsIntoTheAxisRange(int dpi, bool y, int nearest)
        {
            // Snapping on X: 260 is 10 from 250 and 40 from 300, so it gives 250. 1234 clamps to
            // 1000 and 40 to 100. On Y the steps are 200 and 300, so 260 snaps to 300.
            Assert.Equal(nearest, Ranged().FindNearestValid(dpi, y));
        }

        [Theory]
        [InlineData(250, true)]
        [InlineData(125, false)]
        [InlineData(1050, false)]
        [InlineData(0, true)]
        public void DpiIsValidInARangeOnAMultipleOfItsStep(int dpi, bool valid)
        {
            // Judged against the X range: 250 lies on a step of 50, 125 does not, and 1050 is
            // above 1000. 0 is expected to pass even though it is outside the range.
            Assert.Equal(valid, Ranged().IsDPIValid(dpi));
        }

        [Theory]
        [InlineData(ReportRateExtended.REPORT_RATE_EXT_1000, ReportRateExtended.REPORT_RATE_EXT_1000, ArtanisMigrationResult.Migrated, ReportRateExtended.REPORT_RATE_EXT_500)]
        [InlineData(ReportRateExtended.REPORT_RATE_EXT_500, ReportRateExtended.REPORT_RATE_EXT_500, ArtanisMigrationResult.AlreadyMigrated, ReportRateExtended.REPORT_RATE_EXT_500)]
        [InlineData(ReportRateExtended.REPORT_RATE_USB_X8, ReportRateExtended.REPORT_RATE_EXT_1000, ArtanisMigrationResult.Inconsistent, ReportRateExtended.REPORT_RATE_USB_X8)]
        public void MigrationGivesAnOldProfileItsLegacyRateAsWiredAndWirelessRate(
            ReportRateExtended wired, ReportRateExtended wireless, ArtanisMigrationResult result, ReportRateExtended wiredAfter)
        {
            OnboardProfile profile = new Feature8100().GetDefaultProfile();
            profile.SetReportRate(ReportRate.REPORT_RATE_500);
            profile.SetReportRateWired(wired);
            profile.SetReportRateWireless(wireless);

            // With a legacy rate of 500, equal wired and wireless rates of 1000 become 500
            // (Migrated). Rates already at 500 are left alone (AlreadyMigrated). Differing rates
            // are left untouched (Inconsistent). A null profile gives NotApplicable.
            Assert.Equal(result, HIDMouse.MigrateArtanisProfileToV10(profile, null));
            Assert.Equal(wiredAfter, profile.GetReportRateWired());
            Assert.Equal(ArtanisMigrationResult.NotApplicable, HIDMouse.MigrateArtanisProfileToV10(null, null));
        }

        private static Models.ProfileDirectory Directory(int profileCount, params (int sector, bool enabled)[] entries)
        {
            // The sector count of 16 sets the upper bound that the validation cases test against.
            var info = new Feature8100.OnboardProfilesInfo { profile_count = profileCount, profile_count_oob = 1, sector_count = 16 };
            return new Models.ProfileDirectory(info, entries.Select(e => new Feature8100.OnboardProfileDirectoryEntry { sector = e.sector, enabled = e.enabled }).ToList());
        }

        [Fact]
        public void DirectoryIsPaddedWithVirtualEntriesOnFreeSectorsAndExportsWithoutTrailingOnes()
        {
            Models.ProfileDirectory directory = Directory(4, (1, true), (3, false));

            // Four profiles are expected, but only sectors 1 and 3 are listed. Virtual entries
            // fill the free sectors 2 and 4 in ascending order, after the real ones, and indices
            // are renumbered from 1.
            Assert.Equal(new[] { 1, 3, 2, 4 }, directory.Select(e => e.Sector));
            Assert.Equal(new[] { false, false, true, true }, directory.Select(e => e.Virtual));
            Assert.Equal(new[] { 1, 2, 3, 4 }, directory.Select(e => e.Index));
            Assert.False(directory.IsModified);
            Assert.True(directory.Equals(directory.Clone()));

            directory[2].Enabled = true;
            Assert.True(directory.IsModified);
            // Enabling the virtual entry on sector 2 makes it part of the export. Sector 4, still
            // virtual and disabled, is dropped from the end.
            Assert.Equal(new[] { 1, 3, 2 }, directory.GetDirectory().Select(e => e.sector));
        }

        [Theory]
        [InlineData(0, true, 2, "Sector address cannot point to directory")]
        [InlineData(16, true, 2, "Sector address out of range")]
        [InlineData(2, true, 2, "Sector exists multiple times in directory")]
        [InlineData(1, false, 2, "At least one profile must be enabled")]
        public void DirectoryValidationNamesTheFirstFault(int sector, bool enabled, int otherSector, string message)
        {
            Models.ProfileDirectory directory = Directory(3, (sector, enabled), (otherSector, false));

            // Each case has exactly one fault. Sector 0 is the directory's own, 16 is past the
            // last valid sector 15, a second entry on sector 2 is a duplicate, and two disabled
            // entries leave nothing enabled. Throws requires the exact Exception type.
            Assert.Equal(message, Assert.Throws<Exception>(() => directory.Validate()).Message);
        }

        [Theory]
        [InlineData((int)HIDAction.CONSUMER_KEYS.NEXT_TRACK, "Next track")]
        [InlineData((int)HIDAction.CONSUMER_KEYS.PREVIOUS_TRACK, "Previous track")]
        public void MediaKeysCarryTheUsageOfTheirName(int usage, string name)
        {
            // HidCode is indexed by the usage value, so each key's name must sit under the usage
            // of its enum member.
            Assert.Equal(name, HIDConsumerDevice.Instance.HidCode[usage].GetLocalizedKeyName());
        }
    }
}
