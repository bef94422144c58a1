// Stand-in for the device maker's HID++ library: announces the simulated device handles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace logi.hidppio
{
    /// <summary>
    /// Holds the simulated handles. Start announces them through DeviceAdded; handles added later
    /// are announced at once, and a removed handle is announced through DeviceRemoved.
    /// </summary>
    public class HidppDeviceProvider : IDisposable
    {
        private readonly object _sync = new object();
        private readonly List<HidppDevice> _devices = new List<HidppDevice>();
        private bool _started;

        public event Action<DeviceBase> DeviceAdded;
        public event Action<DeviceBase> DeviceRemoved;

        /// <summary>The default set: a receiver with one paired mouse, and a second mouse waiting to pair.</summary>
        public HidppDeviceProvider()
        {
            foreach (HidppDevice device in SimulatedDevices.CreateDefaultSet())
                Add(device);
        }

        public void Start()
        {
            List<HidppDevice> devices;
            lock (_sync)
            {
                if (_started)
                    return;
                _started = true;
                devices = _devices.ToList();
            }
            foreach (HidppDevice device in devices)
                DeviceAdded?.Invoke(device);
        }

        /// <summary>Adds a handle; once started, it is announced at once.</summary>
        public void Add(HidppDevice device)
        {
            bool announce;
            lock (_sync)
            {
                if (_devices.Contains(device))
                    return;
                _devices.Add(device);
                device.Provider = this;
                announce = _started;
            }
            if (announce)
                DeviceAdded?.Invoke(device);
        }

        /// <summary>Removes a handle; once started, its removal is announced.</summary>
        public void Remove(HidppDevice device)
        {
            bool announce;
            lock (_sync)
            {
                if (!_devices.Remove(device))
                    return;
                announce = _started;
            }
            if (announce)
                DeviceRemoved?.Invoke(device);
        }

        public void Dispose()
        {
            lock (_sync)
                _started = false;
        }
    }
}
