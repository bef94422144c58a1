/*
 * A bindable base device model. It holds identity values (product ID, extended model ID, type and
 * name), battery state, a host-mode flag, lighting options and the device's profiles. Each setter
 * raises a change notification only when the value differs. Setting ActiveProfile also updates
 * every profile's Active flag. Disposal follows the standard pattern: Dispose() suppresses
 * finalization and calls Dispose(true), the finalizer calls Dispose(false), and the base
 * Dispose(bool) does nothing, leaving the cleanup to subclasses that override it.
 */
using logi.hidppio;
using Calbelia.ComponentModel;
using static OnboardMemoryManager.Controllers.Battery;
using static OnboardMemoryManager.Controllers.Lighting;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace OnboardMemoryManager.Models
{
    public class Device : ObservableObject, IDisposable
    {
        private long _product_id = 0x00;
        private long _extended_model_id = 0x00;
        private BaseDeviceType _device_type;
        private string _device_name = "";
        private BATTERY_LEVEL _battery_level;
        private CHARGE_STATE _charge_state;
        private int _percent = 50;
        private bool _is_battery_removed = false;
        private Profile _active_profile = null;
        private bool _is_in_host_mode = false;
        /// <summary>
        /// The reference is read-only, but the contents can change. ActiveProfile walks this list
        /// to set each profile's Active flag.
        /// </summary>
        public readonly ObservableCollection<Profile> Profiles = new ObservableCollection<Profile>();
        private ObservableCollection<LightingOption> _lightingOptions;

        /// <summary>
        /// Leaves every field at its initial value: IDs 0, an empty name, 50 percent, no profile
        /// and no lighting options.
        /// </summary>
        protected internal Device()
        {
        }

        /// <summary>
        /// The extended model ID and charge state keep their initial values.
        /// </summary>
        public Device(int product_id, BaseDeviceType device_type, string device_name, BATTERY_LEVEL battery_level)
        {
            _product_id = product_id;
            _device_type = device_type;
            _device_name = device_name;
            _battery_level = battery_level;
        }

        /// <summary>
        /// Finalization is suppressed before Dispose(true) runs, so the finalizer stays off even if
        /// the cleanup throws.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        ~Device()
        {
            Dispose(false);
        }
        /// <summary>
        /// Empty in the base class. Overrides release their own resources and then call this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
           
        }

        /// <summary>
        /// The base answer is always true. Subclasses can override it to answer false or to query
        /// the hardware.
        /// </summary>
        public virtual Task<bool> IsCompatible()
        {
            return Task.FromResult(true);
        }

        // BASE PROPERTIES START

        public long ProductID
        {
            get => _product_id;
            set
            {
                if (value != _product_id)
                {
                    _product_id = value;
                    OnPropertyChanged(nameof(ProductID));
                }
            }
        }

        public long ExtendedModelID
        {
            get => _extended_model_id;
            set
            {
                if (value != _extended_model_id)
                {
                    _extended_model_id = value;
                    OnPropertyChanged(nameof(ExtendedModelID));
                }
            }
        }

        public BaseDeviceType DeviceType
        {
            get => _device_type;
            set
            {
                if (value != _device_type)
                {
                    _device_type = value;
                    OnPropertyChanged(nameof(DeviceType));
                }
            }
        }

        public virtual string DeviceName
        {
            get => _device_name;
            set
            {
                if (value != _device_name)
                {
                    _device_name = value;
                    OnPropertyChanged(nameof(DeviceName));
                }
            }
        }

        public BATTERY_LEVEL BatteryLevel
        {
            get => _battery_level;
            set
            {
                if (value != _battery_level)
                {
                    _battery_level = value;
                    OnPropertyChanged(nameof(BatteryLevel));
                }
            }
        }

        public CHARGE_STATE ChargeState
        {
            get => _charge_state;
            set
            {
                if (value != _charge_state)
                {
                    _charge_state = value;
                    OnPropertyChanged(nameof(ChargeState));
                }
            }
        }

        public int Percent
        {
            get => _percent;
            set
            {
                if (value != _percent)
                {
                    _percent = value;
                    OnPropertyChanged(nameof(Percent));
                }
            }
        }

        public bool IsBatteryRemoved
        {
            get => _is_battery_removed;
            set
            {
                if (value != _is_battery_removed)
                {
                    _is_battery_removed = value;
                    OnPropertyChanged(nameof(IsBatteryRemoved));
                }
            }
        }

        public Profile ActiveProfile
        {
            get => _active_profile;
            set
            {
                if (value != _active_profile)
                {
                    _active_profile = value;
                    OnPropertyChanged(nameof(ActiveProfile));
                    // Runs after the ActiveProfile notification, so listeners to that event still
                    // see the old Active flags. A null value, or a profile that is not in
                    // Profiles, clears the flag on every listed profile.
                    foreach (Profile profile in Profiles)
                    {
                        profile.Active = profile == ActiveProfile;
                    }
                }
            }
        }

        public bool IsInHostMode
        {
            get => _is_in_host_mode;
            // Only subclasses can change this flag. The same holds for LightingOptions.
            protected set
            {
                if (value != _is_in_host_mode)
                {
                    _is_in_host_mode = value;
                    OnPropertyChanged(nameof(IsInHostMode));
                }
            }
        }

        // BASE PROPERTIES END

        public ObservableCollection<LightingOption> LightingOptions
        {
            get => _lightingOptions;
            protected set
            {
                if (value != _lightingOptions)
                {
                    _lightingOptions = value;
                    OnPropertyChanged(nameof(LightingOptions));
                }
            }
        }
    }
}
