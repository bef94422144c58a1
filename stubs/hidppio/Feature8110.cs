// Stand-in for the device maker's HID++ library: simulated feature 0x8110, the mouse button spy.
using System;
using System.Threading.Tasks;

namespace logi.hidppio
{
    public class Feature8110 : HIDDeviceFeature
    {
        private bool _spying;

        /// <summary>The 1-based button released while the spy is on.</summary>
        public event Action<int> OnMouseButtonUp;

        public Feature8110() : base(0x8110)
        {
        }

        public Task StartSpy()
        {
            lock (Sync)
                _spying = true;
            return Task.CompletedTask;
        }

        public Task StopSpy()
        {
            lock (Sync)
                _spying = false;
            return Task.CompletedTask;
        }

        private bool IsSpying
        {
            get { lock (Sync) return _spying; }
        }

        /// <summary>Simulates releasing a button (1-based); reported while the spy is on.</summary>
        public void ReleaseButton(int button)
        {
            if (IsSpying)
                OnMouseButtonUp?.Invoke(button);
        }
    }
}
