/*
 * Models a receiver and the devices paired to it, and decides whether it can take part in quad
 * pairing. Callers keep the paired list current through AddPairedDevice and RemovePairedDevice,
 * which notify PairedDevices and raise the matching event. IsCompatible combines HID++ queries on
 * the handle with checks on that list, so its answer is only as current as the list. Pair asks
 * IsLightspeed2Compatible and LS2ShouldSpecifyPairingSlot whether to request a slot, then pairs a
 * mouse through the handle.
 */
using logi.hidppio;
using OnboardMemoryManager.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace OnboardMemoryManager.Models
{
    public class HIDReceiver : HIDDevice
    {
        /// <summary>
        /// Kept alongside the base so the receiver-only calls (pairing, slot count, product id)
        /// reach the handle; DeviceName still works when it is null.
        /// </summary>
        private HidppDevice hidppDevice;

        private List<HIDDevice> _pairedDevices = new List<HIDDevice>();

        /// <summary>
        /// Receivers with any of these product ids fail IsCompatible, whatever their protocol
        /// version or paired devices.
        /// </summary>
        private static readonly int[] _blacklistedReceiverPIDs =
        {
            0xC526, 0xC527, 0xC528, 0xC529, 0xC52A, 0xC52B, 0xC52C, 0xC52D, 0xC52E,
            0xC52F, 0xC530, 0xC532, 0xC533, 0xC541, 0xC535, 0xC536, 0xC537, 0xC538,
            0xC53B, 0xC53C, 0xC53E, 0xC540, 0xC542, 0xC544, 0xC546, 0xC548, 0xC549
        };

        public event Action<HIDReceiver, HIDDevice> PairedDeviceAdded;

        public event Action<HIDReceiver, HIDDevice> PairedDeviceRemoved;

        public HIDReceiver(HidppDevice hidppDevice, CancellationTokenSource cancellation_token_origin = null) : base(hidppDevice, cancellation_token_origin)
        {
            this.hidppDevice = hidppDevice;
        }

        /// <summary>
        /// Each read picks a resource string by product id: 0xC53A gives Powerplay_Receiver, and
        /// any other id or a null handle gives USB_Receiver. It stores that through DeviceName and
        /// returns the base value.
        /// </summary>
        public override string DeviceName
        {
            get
            {
                if (this.hidppDevice != null && this.hidppDevice.ProductId == 0xC53A)
                {
                    this.DeviceName = Resources.Powerplay_Receiver;
                }
                else
                {
                    this.DeviceName = Resources.USB_Receiver;
                }
                return base.DeviceName;
            }
        }

        /// <summary>
        /// A read-only view over the live list, so it reflects later adds and removes.
        /// </summary>
        public IReadOnlyList<HIDDevice> PairedDevices
        {
            get { return this._pairedDevices.AsReadOnly(); }
        }

        /// <summary>
        /// Duplicates are not rejected; the property notification goes out before the event, so
        /// handlers see the list already updated.
        /// </summary>
        public void AddPairedDevice(HIDDevice device)
        {
            this._pairedDevices.Add(device);

            this.OnPropertyChanged(nameof(this.PairedDevices));

            this.PairedDeviceAdded?.Invoke(this, device);
        }

        /// <summary>
        /// List.Remove drops only the first match; the notification and event fire even when the
        /// device was not in the list.
        /// </summary>
        public void RemovePairedDevice(HIDDevice device)
        {
            this._pairedDevices.Remove(device);

            this.OnPropertyChanged(nameof(this.PairedDevices));

            this.PairedDeviceRemoved?.Invoke(this, device);
        }

        /// <summary>
        /// The await binds before &amp;&amp;, so the keyboard check runs only on a receiver with
        /// more than one slot. Two slots and a paired keyboard give true; two slots with only mice
        /// give false.
        /// </summary>
        public async Task<HidppDeviceIndex> Pair()
        {
            var quadLsSlot = await this.IsLightspeed2Compatible() && this.LS2ShouldSpecifyPairingSlot();
            return await this.hidppDevice.PairQuadDevice(quadLsSlot, BaseDeviceType.MOUSE);
        }

        public Task Unpair(HidppDeviceIndex deviceIndex)
        {
            return this.hidppDevice.UnpairQuadDevice(deviceIndex);
        }

        public override async Task<bool> IsCompatible()
        {
            return await this.IsCompatible(false);
        }

        /// <summary>
        /// Determine if a given receiver is compatible with our HIDPP<->Quad Pairing library implementation
        /// </summary>
        /// <returns>true if the receiver is a compatible receiver</returns>
        public async Task<bool> IsCompatible(bool skip_child_mouse_device_check = false)
        {
            // Checks run in order and the first failure returns false, so a disconnected receiver
            // is rejected before any HID++ query.
            if (!this.IsConnected)
            {
                return false;
            }

            var protoVersion = await this.hidppDevice.ProtocolVersion;
            // Only the major number is compared: 1, 4 or 5 pass, while 2 or 3 fail.
            if (protoVersion.Major != 0x01 && protoVersion.Major < 4)
            {
                // Receiver must support Quad Pairing (HID++ v4.0) or legacy variant v1.1
                return false;
            }

            if (this.DeviceType != BaseDeviceType.RECEIVER)
            {
                // Device mus identify as a receiver
                return false;
            }

            if (_blacklistedReceiverPIDs.Contains((int)this.hidppDevice.ProductId))
            {
                // Device must not be blacklisted
                return false;
            }

            // Matches the exact HIDMouse type, so subclasses are not counted as mice here.
            var pairedMice = this._pairedDevices.Where(device => device.GetType() == typeof(HIDMouse));
            // The skip flag lifts only this connected-mouse check; the protocol loop below still
            // covers every paired mouse.
            if (pairedMice.Where(mouse => mouse.IsConnected).Count() > 0 && !skip_child_mouse_device_check)
            {
                // Currently in a legacy pairing. Cannot integrate.
                return false;
            }

            // Fails only when every slot is taken and none holds a mouse. One slot with a keyboard
            // fails, while one slot with a mouse goes on to the protocol check.
            if ((await this.hidppDevice.PairingSlotCount <= this._pairedDevices.Count)
                && pairedMice.Count() == 0)
            {
                // receiver will not accept a pairing operation
                return false;
            }

            // Every paired mouse must use a lightspeed protocol
            foreach (var device in pairedMice)
            {
                if (device.HidppDeviceHandle.ProtocolType != HidppProtocolType.HIDPP_PROTO_LIGHTSPEED_1 &&
                    device.HidppDeviceHandle.ProtocolType != HidppProtocolType.HIDPP_PROTO_LIGHTSPEED_2 &&
                    device.HidppDeviceHandle.ProtocolType != HidppProtocolType.HIDPP_PROTO_LIGHTSPEED_2_CA &&
                    device.HidppDeviceHandle.ProtocolType != HidppProtocolType.HIDPP_PROTO_LIGHTSPEED_2_LLPM &&
                    device.HidppDeviceHandle.ProtocolType != HidppProtocolType.HIDPP_PROTO_LIGHTSPEED_2_CA_CRC24)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determine if receiver is capable of operating in LightSpeed 2.0 mode.
        /// </summary>
        /// <returns>true if the device can be configured in LightSpeed 2.0 mode</returns>
        public async Task<bool> IsLightspeed2Compatible()
        {
            // 0 or 1 slots fails; 2 or more passes.
            var slots = await this.hidppDevice.PairingSlotCount;
            if (slots <= 1)
            {
                // single pairing slot receivers are not lightspeed 2 capable
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true if a keyboard is among the paired devices.
        /// </summary>
        /// <returns></returns>
        public bool LS2ShouldSpecifyPairingSlot()
        {
            // An empty paired list gives false.
            var pairedKeyboards = this.PairedDevices.Where(device => device.DeviceType == BaseDeviceType.KEYBOARD);
            return pairedKeyboards.FirstOrDefault() != null;
        }
    }
}
