/*
 * Wraps a HidppDevice handle as a Device. It keeps a connection type derived from the handle's
 * transport and the Parent link, and re-evaluates it when the handle reports a connection change
 * or Parent changes. It also re-raises those changes through its own ConnectionChanged event. The
 * product ID, extended model ID and name are fetched through TaskSingleShot wrappers built around
 * the private fetch methods. Each public Get method checks the connection first, and InitAsync
 * awaits them in turn to fill the base properties. Dispose unsubscribes from the handle and
 * disposes the cancellation source.
 */
using logi.hidppio;
using OnboardMemoryManager.Helpers;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace OnboardMemoryManager.Models
{
    public class HIDDevice : Device
    {
        public enum ConnectionType
        {
            UNKNOWN = 0,
            USB = 1,
            BLUETOOTH = 2,
            LIGHTSPEED = 3,
            DISCONNECTED = 4,
        }

        private HidppDevice _hidppDevice;
        /// <summary>
        /// When an origin source is given, this source is linked to it, so cancelling the origin
        /// also cancels this one. Disposing this one leaves the origin untouched.
        /// </summary>
        private readonly CancellationTokenSource _cancellation_token_source;
        private HIDDevice _parent = null;

        private ConnectionType _connectionType = ConnectionType.UNKNOWN;

        private TaskSingleShot<long> _product_id_task;
        private TaskSingleShot<long> _extended_model_id_task;
        private TaskSingleShot<string> _device_name_task;

        public event Action<HIDDevice, bool> ConnectionChanged;

        public HIDDevice(HidppDevice hidppDevice, CancellationTokenSource cancellation_token_origin = null)
        {
            _hidppDevice = hidppDevice;
            if (cancellation_token_origin != null)
            {
                _cancellation_token_source = CancellationTokenSource.CreateLinkedTokenSource(cancellation_token_origin.Token);
            }
            else
            {
                _cancellation_token_source = new CancellationTokenSource();
            }
            // The handle may be null here. In that case no subscription is made and
            // EvaluateConnectionType leaves the type UNKNOWN.
            if (_hidppDevice != null)
                _hidppDevice.ConnectionChanged += OnConnectionChanged;

            // Parent is still null at this point, so a USB handle is rated USB until a Parent is
            // assigned.
            EvaluateConnectionType();

            // Built last. Each wrapper receives the property's value at this moment, which is 0
            // for both IDs and an empty name, because the base constructor used here sets none of
            // them.
            _product_id_task = new TaskSingleShot<long>(getProductID, ProductID);
            _extended_model_id_task = new TaskSingleShot<long>(getExtendedModelID, ExtendedModelID);
            _device_name_task = new TaskSingleShot<string>(getDeviceName, DeviceName);
        }

        /// <summary>
        /// Bluetooth or BLE transport gives BLUETOOTH. USB with no Parent gives USB. Any other
        /// transport with a Parent gives LIGHTSPEED. Anything else gives UNKNOWN. A null handle
        /// leaves the type as it was. Example: a USB handle whose Parent is then set to a receiver
        /// moves from USB to LIGHTSPEED.
        /// </summary>
        private void EvaluateConnectionType()
        {
            ConnectionType new_connection_type = ConnectionType.UNKNOWN;
            if (_hidppDevice != null)
            {
                if (_hidppDevice.TransportType == DeviceTransportType.BLUETOOTH || _hidppDevice.TransportType == DeviceTransportType.BLE)
                {
                    new_connection_type = ConnectionType.BLUETOOTH;
                }
                else if (_hidppDevice.TransportType == DeviceTransportType.USB && Parent == null)
                {
                    new_connection_type = ConnectionType.USB;
                }
                else if (Parent != null)
                {
                    new_connection_type = ConnectionType.LIGHTSPEED;
                }

                if (new_connection_type != ActiveConnectionType)
                {
                    ActiveConnectionType = new_connection_type;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both steps depend on disposing being true, so a finalizer run never touches
                // these managed objects.
                _cancellation_token_source.Dispose();
                if (_hidppDevice != null)
                    _hidppDevice.ConnectionChanged -= OnConnectionChanged;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The awaits run one after another. Each Get call throws if the handle is disconnected,
        /// which stops the remaining fetches.
        /// </summary>
        public virtual async Task InitAsync()
        {
            ProductID = await GetProductID();
            ExtendedModelID = await GetExtendedModelID();
            DeviceName = await GetDeviceName();
        }

        public bool IsConnected => _hidppDevice.IsConnected;

        public override Task<bool> IsCompatible()
        {
            return Task.FromResult(false);
        }

        private void OnConnectionChanged(DeviceBase device, bool is_connected)
        {
            EvaluateConnectionType();
            // A disconnect overrides whatever type was just evaluated. On reconnect, the
            // evaluation above restores USB, BLUETOOTH or LIGHTSPEED.
            if (!is_connected)
            {
                ActiveConnectionType = ConnectionType.DISCONNECTED;
            }
            // IsConnected has no setter because it reads the handle, so its notification is raised
            // here by hand.
            OnPropertyChanged(nameof(IsConnected));
            ConnectionChanged?.Invoke(this, is_connected);
        }

        public string Id => _hidppDevice.Id;
        public HidppDevice HidppDeviceHandle => _hidppDevice;
        public CancellationTokenSource CancellationTokenSrc => _cancellation_token_source;
        public HidppDeviceIndex Index => HidppDeviceHandle.Index;
        /// <summary>
        /// True only for a non-zero index that is a named HidppDeviceIndex value and not RECEIVER.
        /// Example: index 0 gives false.
        /// </summary>
        public bool IsWireless => (byte)Index != 0x00 &&
                                   Index != HidppDeviceIndex.RECEIVER &&
                                   Enum.IsDefined(typeof(HidppDeviceIndex), Index);
        public BaseDeviceType DeviceType => HidppDeviceHandle.DeviceType;
        public HIDDevice Parent
        {
            get => _parent;
            set
            {
                if (value != _parent)
                {
                    _parent = value;
                    // The type is re-evaluated before the Parent notification, so listeners to
                    // Parent already see the new connection type.
                    EvaluateConnectionType();
                    OnPropertyChanged(nameof(Parent));
                }
            }
        }

        /// <summary>
        /// A wireless connection while the battery is charging: the device runs on the cable's
        /// power and its radio at once.
        /// </summary>
        public bool IsUsingDualPowerMode => ActiveConnectionType == ConnectionType.LIGHTSPEED && ChargeState == Controllers.Battery.CHARGE_STATE.CHARGING;

        public ConnectionType ActiveConnectionType
        {
            get => _connectionType;
            protected set
            {
                if (value != _connectionType)
                {
                    _connectionType = value;
                    OnPropertyChanged(nameof(ActiveConnectionType));
                }
            }
        }

        private async Task<long> getProductID()
        {
            // Handles with a protocol major version below 2 report the product ID directly. Newer
            // ones use the model ID from the Feature0003 device info.
            FeatureVersion featureVersion = await _hidppDevice.ProtocolVersion;
            if (featureVersion.Major < 2)
            {
                return _hidppDevice.ProductId;
            }

            Feature0003 feature = _hidppDevice.GetFeature<Feature0003>();
            DeviceInfo info = await feature.GetDeviceInfo();
            return info.model_id;
        }

        public Task<long> GetProductID()
        {
            // The check runs on every call, before the wrapper is reached, so a disconnected
            // device throws even after an earlier successful fetch.
            if (!_hidppDevice.IsConnected)
                throw new Exception("Device not connected");
            return _product_id_task.Get();
        }

        private async Task<long> getExtendedModelID()
        {
            // Stays 0 for handles with a protocol major version below 2, which have no device info
            // to read.
            int extended_model_id = 0x00;

            FeatureVersion featureVersion = await _hidppDevice.ProtocolVersion;
            if (featureVersion.Major >= 2)
            {
                Feature0003 feature = _hidppDevice.GetFeature<Feature0003>();
                DeviceInfo info = await feature.GetDeviceInfo();
                extended_model_id = info.extended_model_id;
            }

            return extended_model_id;
        }

        public Task<long> GetExtendedModelID()
        {
            if (!_hidppDevice.IsConnected)
                throw new Exception("Device not connected");
            return _extended_model_id_task.Get();
        }

        private async Task<string> getDeviceName()
        {
            // The device is queried only while the name is empty. The result is stored through the
            // DeviceName setter, which raises its notification. Handles below protocol 2 keep the
            // empty name.
            if (DeviceName == "")
            {
                FeatureVersion featureVersion = await _hidppDevice.ProtocolVersion;
                if (featureVersion.Major >= 2)
                {
                    DeviceName = await _hidppDevice.GetFeature<Feature0005>().GetDeviceName();
                }
            }
            return DeviceName;
        }

        public virtual Task<string> GetDeviceName()
        {
            if (!_hidppDevice.IsConnected)
                throw new Exception("Device not connected");
            return _device_name_task.Get();
        }
    }
}
