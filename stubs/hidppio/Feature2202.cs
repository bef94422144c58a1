// Stand-in for the device maker's HID++ library: simulated feature 0x2202, extended sensor DPI (X/Y and lift-off distance).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace logi.hidppio
{
    public class Feature2202 : HIDDeviceFeature
    {
        private readonly List<DPIRange> _x_ranges;
        private readonly List<DPIRange> _y_ranges;
        private readonly List<ReportRate> _report_rates;
        private readonly bool _supports_dpi_y;
        private readonly bool _supports_lod;

        public Feature2202(IEnumerable<DPIRange> xRanges, IEnumerable<DPIRange> yRanges, IEnumerable<ReportRate> reportRates, bool supportsDpiY, bool supportsLod) : base(0x2202)
        {
            _x_ranges = xRanges.ToList();
            _y_ranges = yRanges.ToList();
            _report_rates = reportRates.ToList();
            _supports_dpi_y = supportsDpiY;
            _supports_lod = supportsLod;
        }

        /// <param name="axis">0 for X, 1 for Y</param>
        public Task<DPIRanges> GetSensorDpiRanges(int axis)
        {
            return Task.FromResult(new DPIRanges(axis == 1 ? _y_ranges : _x_ranges, _report_rates));
        }

        public Task<SensorCapabilities> GetSensorCapabilities()
        {
            return Task.FromResult(new SensorCapabilities { supports_dpi_y = _supports_dpi_y, supports_lod = _supports_lod });
        }
    }
}
