// Stand-in for the device maker's HID++ library: simulated feature 0x8110, the mouse button spy.
using System;
using System.Threading.Tasks;

namespace logi.hidppio
{
    public class Feature8110 : HIDDeviceFeature
    {
        /// <summary>The 1-based button released while the spy is on.</summary>
        public event Action<int> OnMouseButtonUp;

        public Feature8110() : base(0x8110)
        {
        }

        /// <summary>Nothing presses the simulated buttons, so the spy reports none.</summary>
        public Task StartSpy()
        {
            return Task.CompletedTask;
        }

        public Task StopSpy()
        {
            return Task.CompletedTask;
        }
    }
}
