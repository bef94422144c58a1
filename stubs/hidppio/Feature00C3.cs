// Stand-in for the device maker's HID++ library: simulated feature 0x00C3, whether the device is connected directly.
using System.Threading.Tasks;

namespace logi.hidppio
{
    public class Feature00C3 : HIDDeviceFeature
    {
        private bool _directly_connected;

        public Feature00C3(bool directlyConnected) : base(0x00C3)
        {
            _directly_connected = directlyConnected;
        }

        /// <summary>Simulates plugging the device in, or unplugging it.</summary>
        public bool DirectlyConnected
        {
            get { lock (Sync) return _directly_connected; }
            set { lock (Sync) _directly_connected = value; }
        }

        public Task<bool> IsDeviceDirectlyConnected()
        {
            return Task.FromResult(DirectlyConnected);
        }
    }
}
