// Stand-in for the device maker's HID++ library: simulated feature 0x1000, battery level and status.
using System;

namespace logi.hidppio
{
    public class Feature1000 : HIDDeviceFeature
    {
        public enum BATTERY_STATUS
        {
            DISCHARGING,
            RECHARGING,
        }

        public class BatteryLevelStatus
        {
            /// <summary>Percent.</summary>
            public int battery_discharge_level;
            public BATTERY_STATUS battery_status;

            internal BatteryLevelStatus Copy() => (BatteryLevelStatus)MemberwiseClone();
        }

        private BatteryLevelStatus _status;

        public event Action<BatteryLevelStatus> BatteryLevelStatusBroadcast;

        public Feature1000(int level, BATTERY_STATUS status) : base(0x1000)
        {
            _status = new BatteryLevelStatus { battery_discharge_level = level, battery_status = status };
        }

        public BatteryLevelStatus GetBatteryLevelStatus()
        {
            lock (Sync)
                return _status.Copy();
        }

        /// <summary>Simulates a change of the battery; the device broadcasts it.</summary>
        public void SetBatteryLevelStatus(int level, BATTERY_STATUS status)
        {
            BatteryLevelStatus broadcast;
            lock (Sync)
            {
                _status = new BatteryLevelStatus { battery_discharge_level = level, battery_status = status };
                broadcast = _status.Copy();
            }
            BatteryLevelStatusBroadcast?.Invoke(broadcast);
        }
    }
}
