// Stand-in for the device maker's HID++ library: simulated feature 0x1004, battery state of charge.
using System;

namespace logi.hidppio
{
    public class Feature1004 : HIDDeviceFeature
    {
        public enum BATTERY_WORKFLOW
        {
            DISCHARGING,
            CHARGING_COMPLETE,
        }

        public class Capabilities
        {
            public bool removable_battery_cap;
        }

        public class BatteryStatus
        {
            /// <summary>Percent.</summary>
            public int state_of_charge;
            public BATTERY_WORKFLOW charging_status;
            public bool is_battery_removed;

            internal BatteryStatus Copy() => (BatteryStatus)MemberwiseClone();
        }

        private readonly bool _removable_battery;
        private BatteryStatus _status;

        public event Action<BatteryStatus> BatteryStatusBroadcast;

        public Feature1004(BatteryStatus status, bool removableBattery = false) : base(0x1004)
        {
            _status = status.Copy();
            _removable_battery = removableBattery;
        }

        public Capabilities GetCapabilities()
        {
            return new Capabilities { removable_battery_cap = _removable_battery };
        }

        public BatteryStatus GetStatus()
        {
            lock (Sync)
                return _status.Copy();
        }

        /// <summary>Simulates a change of the battery; the device broadcasts it.</summary>
        public void SetStatus(BatteryStatus status)
        {
            BatteryStatus broadcast;
            lock (Sync)
            {
                _status = status.Copy();
                broadcast = _status.Copy();
            }
            BatteryStatusBroadcast?.Invoke(broadcast);
        }
    }
}
