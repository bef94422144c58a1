// Stand-in for the device maker's HID++ library: simulated feature 0x1B0C, analog buttons.
using System;
using System.Threading.Tasks;

namespace logi.hidppio
{
    public class Feature1B0C : HIDDeviceFeature
    {
        public class Capabilities
        {
            /// <summary>Bit n set: general button n is analog.</summary>
            public int analog_buttons_bitfield;
            public int analog_button_level_resolution;
            public int rt_sensitivity_resolution;
            public int haptics_resolution;

            internal Capabilities Copy() => (Capabilities)MemberwiseClone();
        }

        private readonly Capabilities _capabilities;

        /// <summary>Live key travel, one byte per analog button; sent only while monitoring is on.</summary>
        public event Action<byte[]> ActuationLevelsBroadcast;

        public Feature1B0C(Capabilities capabilities) : base(0x1B0C)
        {
            _capabilities = capabilities.Copy();
        }

        public Capabilities GetAnalogCapabilities()
        {
            return _capabilities.Copy();
        }

        /// <summary>Turns the live broadcasts on for timeoutSeconds, or off; nothing presses the simulated buttons, so none is sent.</summary>
        public Task SetMonitoringMode(bool enable, byte timeoutSeconds, byte framerateLimit)
        {
            return Task.CompletedTask;
        }
    }
}
