// Stand-in for the device maker's HID++ library: a simulated device handle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace logi.hidppio
{
    public class DeviceBase
    {
        protected DeviceBase(string id, BaseDeviceType deviceType)
        {
            Id = id;
            DeviceType = deviceType;
        }

        /// <summary>The handle's identity, unique among the handles of a provider.</summary>
        public string Id { get; }

        public BaseDeviceType DeviceType { get; }
    }

    /// <summary>
    /// A simulated device: it exposes the features it was built with, and a receiver keeps a slot
    /// table of the devices paired to it.
    /// </summary>
    public class HidppDevice : DeviceBase
    {
        private readonly object _sync = new object();
        private readonly List<HIDDeviceFeature> _features;
        private readonly Dictionary<HidppDeviceIndex, HidppDevice> _slots = new Dictionary<HidppDeviceIndex, HidppDevice>();
        private readonly List<HidppDevice> _waiting = new List<HidppDevice>();
        private bool _connected = true;

        public HidppDevice(string id, BaseDeviceType deviceType, ushort productId, params HIDDeviceFeature[] features) : base(id, deviceType)
        {
            ProductId = productId;
            _features = features.ToList();
        }

        /// <summary>The USB product id of the handle.</summary>
        public ushort ProductId { get; }

        public DeviceTransportType TransportType { get; set; } = DeviceTransportType.USB;

        public HidppProtocolType ProtocolType { get; set; } = HidppProtocolType.HIDPP_PROTO_NONE;

        /// <summary>The HID++ protocol version the device answers with.</summary>
        public Version Protocol { get; set; } = new Version(4, 2);

        /// <summary>The number of pairing slots, for a receiver.</summary>
        public int SlotCount { get; set; }

        /// <summary>The slot on its receiver; RECEIVER for a receiver or a device plugged in directly.</summary>
        public HidppDeviceIndex Index { get; internal set; } = HidppDeviceIndex.RECEIVER;

        /// <summary>The receiver a paired device is reached through; null for direct devices.</summary>
        public HidppDevice Parent { get; internal set; }

        /// <summary>The provider that announced the handle.</summary>
        internal HidppDeviceProvider Provider { get; set; }

        public event Action<DeviceBase, bool> ConnectionChanged;

        /// <summary>Whether the device is reachable; setting a new value raises ConnectionChanged.</summary>
        public bool IsConnected
        {
            get { lock (_sync) return _connected; }
            set
            {
                lock (_sync)
                {
                    if (_connected == value)
                        return;
                    _connected = value;
                }
                ConnectionChanged?.Invoke(this, value);
            }
        }

        public Task<FeatureVersion> ProtocolVersion => Task.FromResult(new FeatureVersion(Protocol.Major));

        public Task<Version> GetProtocolVersion()
        {
            return Task.FromResult(Protocol);
        }

        public Task<int> PairingSlotCount => Task.FromResult(SlotCount);

        /// <summary>The feature of type T, or null when the device does not expose it.</summary>
        public T GetFeature<T>() where T : HIDDeviceFeature
        {
            return _features.OfType<T>().FirstOrDefault();
        }

        public Task<bool> HasFeature(int featureId)
        {
            return Task.FromResult(_features.Any(f => f.FeatureId == featureId));
        }

        /// <summary>Tells the device its loss is expected (it is about to be unpaired); the simulation loses it only when unpaired.</summary>
        public void SetDisconnecting(bool disconnecting)
        {
        }

        /// <summary>
        /// Puts a device in the receiver's first free slot and announces it through the receiver's
        /// provider. Throws a TimeoutException when no slot is free.
        /// </summary>
        public HidppDeviceIndex Pair(HidppDevice device)
        {
            lock (_sync)
            {
                HidppDeviceIndex index = FreeSlot();
                _slots[index] = device;
                device.Index = index;
                device.Parent = this;
                device.TransportType = DeviceTransportType.RECEIVER;
                if (device.ProtocolType == HidppProtocolType.HIDPP_PROTO_NONE)
                    device.ProtocolType = HidppProtocolType.HIDPP_PROTO_LIGHTSPEED_2;
            }
            Provider?.Add(device);
            return device.Index;
        }

        /// <summary>Makes a device wait to be paired, until PairQuadDevice takes it.</summary>
        public void OfferForPairing(HidppDevice device)
        {
            lock (_sync)
                _waiting.Add(device);
        }

        /// <summary>
        /// Pairs the first device of that type waiting to pair, in the first free slot (also when
        /// the host specifies the slot). Fails with a timeout when nothing waits or no slot is free.
        /// </summary>
        public Task<HidppDeviceIndex> PairQuadDevice(bool specifyPairingSlot, BaseDeviceType type)
        {
            HidppDevice device;
            lock (_sync)
            {
                device = _waiting.FirstOrDefault(d => d.DeviceType == type);
                if (device == null || _slots.Count >= SlotCount)
                    return Task.FromException<HidppDeviceIndex>(new TimeoutException("pairing timeout: no device paired"));
                _waiting.Remove(device);
            }
            return Task.FromResult(Pair(device));
        }

        /// <summary>Frees the slot and removes the device's handle; fails with "timeout" when the slot is empty.</summary>
        public Task UnpairQuadDevice(HidppDeviceIndex index)
        {
            HidppDevice device;
            lock (_sync)
            {
                if (!_slots.TryGetValue(index, out device))
                    return Task.FromException(new TimeoutException("timeout"));
                _slots.Remove(index);
            }
            Provider?.Remove(device);
            return Task.CompletedTask;
        }

        private HidppDeviceIndex FreeSlot()
        {
            for (int i = 1; i <= SlotCount; i++)
            {
                if (!_slots.ContainsKey((HidppDeviceIndex)i))
                    return (HidppDeviceIndex)i;
            }
            throw new TimeoutException("pairing timeout: no free pairing slot");
        }
    }
}
