// Stand-in for the device maker's HID++ library: simulated feature 0x1001, battery voltage.
using System;

namespace logi.hidppio
{
    public class Feature1001 : HIDDeviceFeature
    {
        public enum BATTERY_INFO
        {
            DISCHARGING,
            CHARGING,
            END_OF_CHARGE,
        }

        public class BatteryInfo
        {
            /// <summary>Millivolts.</summary>
            public int battery_voltage;
            public bool ext_power;
            public BATTERY_INFO charge_status;
            public bool critical;

            internal BatteryInfo Copy() => (BatteryInfo)MemberwiseClone();
        }

        private BatteryInfo _info;

        public event Action<BatteryInfo> BatteryInfoBroadcast;

        public Feature1001(BatteryInfo info) : base(0x1001)
        {
            _info = info.Copy();
        }

        public BatteryInfo GetBatteryInfo()
        {
            lock (Sync)
                return _info.Copy();
        }

        /// <summary>Simulates a change of the battery; the device broadcasts it.</summary>
        public void SetBatteryInfo(BatteryInfo info)
        {
            BatteryInfo broadcast;
            lock (Sync)
            {
                _info = info.Copy();
                broadcast = _info.Copy();
            }
            BatteryInfoBroadcast?.Invoke(broadcast);
        }
    }
}
