// Stand-in for the device maker's HID++ library: simulated feature 0x8060, legacy report rate.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace logi.hidppio
{
    public class Feature8060 : HIDDeviceFeature
    {
        private readonly ReportRates _supported;

        public Feature8060(IEnumerable<ReportRate> supported) : base(0x8060)
        {
            _supported = new ReportRates(supported);
        }

        public Task<ReportRates> GetReportRateSupportedData()
        {
            return Task.FromResult(_supported);
        }
    }
}
