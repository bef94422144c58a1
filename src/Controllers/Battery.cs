/*
 * Tracks the battery level, charge state, percentage and removal flag of one HID device, and
 * raises OnBatteryStatus when they change. The constructor starts init on a background task. init
 * uses the first battery feature the device reports, checking 0x1004, then 0x1001, then 0x1000. It
 * subscribes to that feature's broadcast and passes the initial reading through the same handler.
 * Each handler writes State, Percent and Level through setters that emit on every change, then
 * emits once more, so one reading can raise several events.
 */
using OnboardMemoryManager.Models;
using OnboardMemoryManager.Helpers;
using logi.hidppio;
using System;
using System.Threading.Tasks;

namespace OnboardMemoryManager.Controllers
{
    public class Battery
    {
        /// <summary>
        /// Raised once by each setter whose value changed and once at the end of most readings;
        /// each call gets a fresh snapshot of all four properties.
        /// </summary>
        public event EventHandler<OnBatteryStatusEventArgs> OnBatteryStatus;

        /// <summary>
        /// UNDEFINED is the value of _level until the first reading; the 0x1001 and 0x1000 paths
        /// never produce HIGH.
        /// </summary>
        public enum BATTERY_LEVEL
        {
            UNDEFINED = 0,
            EMPTY = 1,
            LOW = 2,
            MEDIUM = 3,
            HIGH = 4,
            FULL = 5
        }

        public enum CHARGE_STATE
        {
            DISCHARGING = 0,
            CHARGING = 1
        }

        protected HIDDevice _device;
        protected HidppDevice _hidppDevice;

        protected BATTERY_LEVEL _level;
        protected CHARGE_STATE _state;
        /// <summary>
        /// Percent reports 50 until a reading replaces it, and because setters fire only on change,
        /// a first reading of exactly 50 raises no Percent event.
        /// </summary>
        protected int _percent = 50;
        protected bool _is_battery_removed;
        /// <summary>
        /// Only the 0x1004 path sets this, so on other paths IsBatteryRemoved always reads false.
        /// </summary>
        protected bool _battery_removed_support;

        /// <summary>
        /// Returns before init has run, so the properties keep their defaults until the first
        /// reading arrives.
        /// </summary>
        public Battery(HIDDevice device)
        {
            this._device = device;
            this._hidppDevice = device.HidppDeviceHandle;

            // The task is discarded, so any exception thrown by init is not rethrown to the
            // constructor's caller.
            _ = Task.Factory.StartNew(async () =>
            {
                await init();
            });
        }

        public class OnBatteryStatusEventArgs : EventArgs
        {
            public BATTERY_LEVEL Level { get; set; }
            public CHARGE_STATE State { get; set; }

            public int Percent { get; set; }

            public bool IsBatteryRemoved { get; set; }
        }

        /// <summary>
        /// Only one feature is subscribed; if none of the three is present, no event is ever raised
        /// and all values stay at their defaults.
        /// </summary>
        private async Task init()
        {
            if (await _hidppDevice.HasFeature(0x1004))
            {
                var f1004 = _hidppDevice.GetFeature<Feature1004>();
                // Subscribing before the initial read means a broadcast arriving in between is
                // still handled; the initial reading then goes through the same handler as later
                // broadcasts.
                f1004.BatteryStatusBroadcast += onF1004Broadcast;

                _battery_removed_support = f1004.GetCapabilities().removable_battery_cap;

                var initialState = f1004.GetStatus();
                this.onF1004Broadcast(initialState);
            }
            else if (await _hidppDevice.HasFeature(0x1001))
            {
                var f1001 = _hidppDevice.GetFeature<Feature1001>();
                f1001.BatteryInfoBroadcast += onF1001Broadcast;

                var initialState = f1001.GetBatteryInfo();
                this.onF1001Broadcast(initialState);
            }
            else if (await _hidppDevice.HasFeature(0x1000))
            {
                var f1000 = _hidppDevice.GetFeature<Feature1000>();
                f1000.BatteryLevelStatusBroadcast += onF1000Broadcast;

                var initialState = f1000.GetBatteryLevelStatus();
                this.onF1000Broadcast(initialState);
            }
        }

        /// <summary>
        /// Uses state_of_charge directly as the percentage; for example 14 gives EMPTY, 15 LOW, 49
        /// MEDIUM, 89 HIGH and 90 FULL.
        /// </summary>
        private void onF1004Broadcast(Feature1004.BatteryStatus info)
        {
            // Any charging_status other than DISCHARGING counts as CHARGING.
            this.State = info.charging_status == Feature1004.BATTERY_WORKFLOW.DISCHARGING ? CHARGE_STATE.DISCHARGING : CHARGE_STATE.CHARGING;

            var percent = info.state_of_charge;

            this.Percent = percent;
            if (percent < 15)
            {
                Level = BATTERY_LEVEL.EMPTY;
            }
            else if (percent < 30)
            {
                Level = BATTERY_LEVEL.LOW;
            }
            else if (percent < 50)
            {
                Level = BATTERY_LEVEL.MEDIUM;
            }
            else if (percent < 90)
            {
                Level = BATTERY_LEVEL.HIGH;
            }
            else
            {
                Level = BATTERY_LEVEL.FULL;
            }

            this.IsBatteryRemoved = info.is_battery_removed;
            // Emits even when no setter changed anything, so every 0x1004 reading produces at
            // least one event.
            emitBatteryStatusEvent();
        }

        /// <summary>
        /// Derives a percentage from the reported voltage unless the reading is end of charge or
        /// critical while discharging, which set fixed values.
        /// </summary>
        private void onF1001Broadcast(Feature1001.BatteryInfo info)
        {
            this.State = info.ext_power ? CHARGE_STATE.CHARGING : CHARGE_STATE.DISCHARGING; // map the external power input to our state.

            // Both early returns skip the final emit, so these readings raise events only through
            // setters whose values changed.
            if (info.charge_status == Feature1001.BATTERY_INFO.END_OF_CHARGE)
            {
                Level = BATTERY_LEVEL.FULL;
                this.Percent = 100;
                return;
            }
            else if (info.critical && this.State == CHARGE_STATE.DISCHARGING)
            {
                Level = BATTERY_LEVEL.EMPTY;
                this.Percent = 1; // can't give back 0 because the device would shutdown most likely.
                return;
            }

            // The listed product ids share one set of curve constants; every other id uses the
            // default set.
            var ProductID = (UInt64) _device.ProductID;
            float min_voltage, 
                res,
                poly_a, poly_b, poly_c, poly_d,
                poly_a_low, poly_b_low, poly_c_low, poly_d_low,
                voltage_prop;

            int percent;
 
            switch (ProductID)
            {
                case 0x407FUL:
                case 0xC081UL:
                case 0xC082UL:
                case 0xC087UL:
                case 0x4087C09100000000UL:
                    min_voltage = 3.632f;
                    res = 2837.09f;

                    poly_a = -2738.1084f; poly_b = 26431.285f; poly_c = -85045.12f; poly_d = 94026.48f;
                    poly_a_low = -18016.254f; poly_b_low = 219290.1f; poly_c_low = -892579.75f; poly_d_low = 1215175.9f;
                    break;
                default:
                    min_voltage = 3.655f;
                    res = 902.34f;

                    poly_a = -15695.751f; poly_b = 166612.55f; poly_c = -589698.94f; poly_d = 696795.9f;
                    poly_a_low = 8350.133f; poly_b_low = -95306.16f; poly_c_low = 360382.25f; poly_d_low = -450903.6f;
                    break;
            }

            // Dividing by 1000 puts the reading on the same scale as min_voltage; for example 3700
            // becomes 3.7.
            voltage_prop = info.battery_voltage / 1000f;

            // Below min_voltage the first coefficient set is used, at or above it the _low set;
            // with the default constants, 3.7 is not below 3.655, so the _low set applies.
            float poly_a_prop = voltage_prop < min_voltage ? poly_a : poly_a_low,
                poly_b_prop = voltage_prop < min_voltage ? poly_b : poly_b_low,
                poly_c_prop = voltage_prop < min_voltage ? poly_c : poly_c_low,
                poly_d_prop = voltage_prop < min_voltage ? poly_d : poly_d_low;

            // Evaluates the cubic a·v³ + b·v² + c·v + d at the scaled voltage.
            var batteryCapacity = (poly_a_prop * (float) Math.Pow(voltage_prop, 3) + poly_b_prop * (float) Math.Pow(voltage_prop, 2) + poly_c_prop * voltage_prop + poly_d_prop);

            var remainingCapacity = res - batteryCapacity;

            // Percent is 100·(res − capacity)/res, clamped to 0..100 and truncated by the cast;
            // with res 902.34 and capacity 451.17 this gives 50, and a capacity above res gives 0.
            percent = (int) MathHelpers.Clamp(100f * (remainingCapacity / res), 0f, 100f);

            this.Percent = percent;
            // Thresholds here are 10/30/70 with no HIGH band; 69 gives MEDIUM and 70 gives FULL.
            if (percent < 10)
            {
                Level = BATTERY_LEVEL.EMPTY;
            }
            else if (percent >= 10 && percent < 30)
            {
                Level = BATTERY_LEVEL.LOW;
            }
            else if (percent >= 30 && percent < 70)
            {
                Level = BATTERY_LEVEL.MEDIUM;
            }
            else
            {
                Level = BATTERY_LEVEL.FULL;
            }

            emitBatteryStatusEvent();
        }

        /// <summary>
        /// Uses battery_discharge_level directly as the percentage, with the same 10/30/70 bands as
        /// the voltage path; any status other than DISCHARGING counts as CHARGING.
        /// </summary>
        private void onF1000Broadcast(Feature1000.BatteryLevelStatus info)
        {
            this.State = info.battery_status == Feature1000.BATTERY_STATUS.DISCHARGING ? CHARGE_STATE.DISCHARGING : CHARGE_STATE.CHARGING;

            var percent = info.battery_discharge_level;

            this.Percent = percent;
            if (percent < 10)
            {
                Level = BATTERY_LEVEL.EMPTY;
            }
            else if (percent >= 10 && percent < 30)
            {
                Level = BATTERY_LEVEL.LOW;
            }
            else if (percent >= 30 && percent < 70)
            {
                Level = BATTERY_LEVEL.MEDIUM;
            }
            else
            {
                Level = BATTERY_LEVEL.FULL;
            }

            emitBatteryStatusEvent();
        }

        /// <summary>
        /// The setter emits only when the value changes, so repeated readings at the same level
        /// raise nothing from here.
        /// </summary>
        public BATTERY_LEVEL Level
        {
            get
            {
                return this._level;
            }
            set
            {
                if (value != this._level)
                {
                    this._level = value;
                    emitBatteryStatusEvent();
                }
            }
        }

        public CHARGE_STATE State
        {
            get
            {
                return this._state;
            }
            set
            {
                if (value != this._state)
                {
                    this._state = value;
                    emitBatteryStatusEvent();
                }
            }
        }

        public int Percent
        {
            get
            {
                return _percent;
            }
            set
            {
                if (value != _percent)
                {
                    _percent = value;
                    emitBatteryStatusEvent();
                }
            }
        }

        public bool IsBatteryRemoved
        {
            get
            {
                // Reports removal only when the device declared removable-battery support,
                // whatever the last reading said.
                return this._is_battery_removed && this._battery_removed_support;
            }
            set
            {
                if (value != this._is_battery_removed)
                {
                    this._is_battery_removed = value;
                    emitBatteryStatusEvent();
                }
            }
        }

        /// <summary>
        /// Copying the delegate first means a handler removed between the null check and the call
        /// cannot cause a null invoke. When called from a setter partway through a reading, the
        /// snapshot mixes new and not-yet-updated values.
        /// </summary>
        private void emitBatteryStatusEvent()
        {
            var handler = OnBatteryStatus;
            var args = new OnBatteryStatusEventArgs
            {
                Level = this.Level,
                State = this.State,
                Percent = this.Percent,
                IsBatteryRemoved = this.IsBatteryRemoved
            };
            handler?.Invoke(this, args);
        }
    }
}
