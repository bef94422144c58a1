// Stand-in for the device maker's HID++ library: simulated feature 0x0005, the device name.
using System.Threading.Tasks;

namespace logi.hidppio
{
    public class Feature0005 : HIDDeviceFeature
    {
        private readonly string _name;

        public Feature0005(string name) : base(0x0005)
        {
            _name = name;
        }

        public Task<string> GetDeviceName()
        {
            return Task.FromResult(_name);
        }
    }
}
