using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using logi.hidppio;
using OnboardMemoryManager.Models;
using Xunit;

namespace OnboardMemoryManager.Tests
{
    public class ModelTests
    {
        private static readonly Feature1B0C.Capabilities Capabilities = new Feature1B0C.Capabilities
        {
            analog_buttons_bitfield = 0b11, analog_button_level_resolution = 40, rt_sensitivity_resolution = 20, haptics_resolution = 5
        };

        // Left and right differ in every setting; written collects the left button's changes.
        private static AnalogButtons Pair(List<string> written = null)
        {
            var buttons = new ObservableCollection<AnalogButton>
            {
                new AnalogButton { ActuationPoint = 10, RapidTriggerSensitivity = 3, HapticLevel = 1, IsRapidTriggerEnabled = true },
                new AnalogButton { ActuationPoint = 20, RapidTriggerSensitivity = 4, HapticLevel = 2, IsRapidTriggerEnabled = false },
            };
            buttons[0].PropertyChanged += (s, e) => written?.Add(e.PropertyName);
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
            var device = new HIDDevice(handle, new CancellationTokenSource());
            HIDDevice.ConnectionType connected = device.ActiveConnectionType;

            handle.IsConnected = false;
            Assert.Equal(HIDDevice.ConnectionType.DISCONNECTED, device.ActiveConnectionType);
            handle.IsConnected = true;
            Assert.Equal(connected, device.ActiveConnectionType);
        }

        [Theory]
        [InlineData(AnalogButtonTarget.Left, 30, 20)]
        [InlineData(AnalogButtonTarget.Right, 10, 30)]
        [InlineData(AnalogButtonTarget.All, 30, 30)]
        public void SelectionWritesOnlyItsTarget(AnalogButtonTarget target, int left, int right)
        {
            AnalogButtons pair = Pair();
            var selection = new AnalogButtonSelection(pair, target);

            selection.ActuationPoint = 30;

            Assert.Equal(left, pair.AnalogButtonsCollection[0].ActuationPoint);
            Assert.Equal(right, pair.AnalogButtonsCollection[1].ActuationPoint);
        }

        [Theory]
        [InlineData(AnalogButtonTarget.All, true)]
        [InlineData(AnalogButtonTarget.Left, false)]
        [InlineData(AnalogButtonTarget.Right, false)]
        public void OnlyAllModeReportsDifferingButtonsAsMixed(AnalogButtonTarget target, bool mixed)
        {
            var selection = new AnalogButtonSelection(Pair(), target);

            Assert.Equal(mixed, selection.HasMixedActuationPoint);
            Assert.Equal(mixed, selection.HasMixedRapidTriggerEnabled);
        }

        [Fact]
        public void AllModeReadsTheLastSingleTargetAndRapidTriggerOnlyWhenBothAreOn()
        {
            AnalogButtons pair = Pair();
            var selection = new AnalogButtonSelection(pair, AnalogButtonTarget.Right);
            selection.Target = AnalogButtonTarget.All;

            Assert.Equal(20, selection.ActuationPoint);
            Assert.False(selection.IsRapidTriggerEnabled);

            // While mixed, a false write is dropped; true enables both, after which false disables both.
            selection.IsRapidTriggerEnabled = false;
            Assert.True(pair.AnalogButtonsCollection[0].IsRapidTriggerEnabled);
            selection.IsRapidTriggerEnabled = true;
            selection.IsRapidTriggerEnabled = false;
            Assert.False(pair.AnalogButtonsCollection[0].IsRapidTriggerEnabled || pair.AnalogButtonsCollection[1].IsRapidTriggerEnabled);
        }

        [Fact]
        public void ConfigurableCopiesFollowTheButtonsButNotTheOtherWay()
        {
            var written = new List<string>();
            AnalogButtons pair = Pair(written);
            pair.Initialize();

            pair.ConfigurableButtons[0].HapticLevel = 4;
            Assert.Empty(written);
            Assert.Equal(1, pair.AnalogButtonsCollection[0].HapticLevel);

            pair.AnalogButtonsCollection[0].ActuationPoint = 33;
            Assert.Equal(33, pair.ConfigurableButtons[0].ActuationPoint);
            Assert.Equal(1, pair.ConfigurableButtons[0].HapticLevel);
        }
    }
}
