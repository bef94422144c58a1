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
        private readonly byte[] _key_travel;
        private bool _monitoring;
        private DateTime _monitoring_until;

        /// <summary>Live key travel, one byte per analog button; sent only while monitoring is on.</summary>
        public event Action<byte[]> ActuationLevelsBroadcast;

        public Feature1B0C(Capabilities capabilities) : base(0x1B0C)
        {
            _capabilities = capabilities.Copy();
            int count = 0;
            for (int bits = capabilities.analog_buttons_bitfield; bits != 0; bits &= bits - 1)
                count++;
            _key_travel = new byte[count];
        }

        public Capabilities GetAnalogCapabilities()
        {
            lock (Sync)
                return _capabilities.Copy();
        }

        /// <summary>Turns the live broadcasts on for timeoutSeconds, or off; the frame-rate limit is not simulated.</summary>
        public Task SetMonitoringMode(bool enable, byte timeoutSeconds, byte framerateLimit)
        {
            lock (Sync)
            {
                _monitoring = enable;
                _monitoring_until = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            }
            return Task.CompletedTask;
        }

        /// <summary>Whether the broadcasts are on and their timeout has not run out.</summary>
        private bool IsMonitoring
        {
            get { lock (Sync) return _monitoring && DateTime.UtcNow < _monitoring_until; }
        }

        /// <summary>Simulates pressing an analog button to a depth; broadcast while monitoring.</summary>
        public void SetKeyTravel(int analogIndex, byte level)
        {
            byte[] broadcast;
            lock (Sync)
            {
                _key_travel[analogIndex] = level;
                broadcast = (byte[])_key_travel.Clone();
            }
            if (IsMonitoring)
                ActuationLevelsBroadcast?.Invoke(broadcast);
        }
    }
}
