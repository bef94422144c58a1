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

        private readonly BatteryInfo _info;

        public event Action<BatteryInfo> BatteryInfoBroadcast;

        public Feature1001(BatteryInfo info) : base(0x1001)
        {
            _info = info.Copy();
        }

        public BatteryInfo GetBatteryInfo()
        {
            return _info.Copy();
        }
    }
}
