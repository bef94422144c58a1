// Stand-in for the device maker's HID++ library: simulated feature 0x2201, sensor DPI.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace logi.hidppio
{
    public class Feature2201 : HIDDeviceFeature
    {
        private readonly List<DPIRange> _ranges;
        private readonly List<ReportRate> _report_rates;

        public Feature2201(IEnumerable<DPIRange> ranges, IEnumerable<ReportRate> reportRates) : base(0x2201)
        {
            _ranges = ranges.ToList();
            _report_rates = reportRates.ToList();
        }

        public Task<DPIRanges> GetSensorDpiRanges(int sensorIndex)
        {
            return Task.FromResult(new DPIRanges(_ranges, _report_rates));
        }
    }
}
