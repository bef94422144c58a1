// Stand-in for the device maker's HID++ library: simulated feature 0x0003, device information.
using System.Threading.Tasks;

namespace logi.hidppio
{
    public class DeviceInfo
    {
        /// <summary>Up to four 16-bit product ids, the first in the top 16 bits.</summary>
        public long model_id;
        public int extended_model_id;
    }

    public class Feature0003 : HIDDeviceFeature
    {
        private readonly long _model_id;
        private readonly int _extended_model_id;

        public Feature0003(ulong modelId, int extendedModelId = 0) : base(0x0003)
        {
            _model_id = unchecked((long)modelId);
            _extended_model_id = extendedModelId;
        }

        public Task<DeviceInfo> GetDeviceInfo()
        {
            return Task.FromResult(new DeviceInfo { model_id = _model_id, extended_model_id = _extended_model_id });
        }
    }
}
