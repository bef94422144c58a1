// Stand-in for the device maker's HID++ library: simulated feature 0x00C3, whether the device is connected directly.
using System.Threading.Tasks;

namespace logi.hidppio
{
    public class Feature00C3 : HIDDeviceFeature
    {
        private readonly bool _directly_connected;

        public Feature00C3(bool directlyConnected) : base(0x00C3)
        {
            _directly_connected = directlyConnected;
        }

        public Task<bool> IsDeviceDirectlyConnected()
        {
            return Task.FromResult(_directly_connected);
        }
    }
}
