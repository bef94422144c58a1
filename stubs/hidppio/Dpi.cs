// Stand-in for the device maker's HID++ library: the DPI ranges and sensor capabilities a simulated sensor reports.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace logi.hidppio
{
    /// <summary>Valid DPI values lie in start..end and are multiples of step.</summary>
    public class DPIRange
    {
        public DPIRange(int start, int end, int step)
        {
            this.start = start;
            this.end = end;
            this.step = step;
        }

        public int start;
        public int end;
        public int step;
    }

    /// <summary>The DPI ranges of a sensor axis, with the legacy report rates the sensor offers.</summary>
    public class DPIRanges
    {
        private readonly List<ReportRate> _report_rates;

        public DPIRanges(IEnumerable<DPIRange> ranges, IEnumerable<ReportRate> reportRates)
        {
            this.ranges = new ReadOnlyCollection<DPIRange>(ranges.Select(r => new DPIRange(r.start, r.end, r.step)).ToList());
            _report_rates = reportRates.ToList();
        }

        public ReadOnlyCollection<DPIRange> ranges { get; }

        public int getNumSupportedReportRates()
        {
            return _report_rates.Count;
        }

        public ReportRate getReportRate(int index)
        {
            return _report_rates[index];
        }
    }

    public class SensorCapabilities
    {
        public bool supports_dpi_y;
        public bool supports_lod;
    }
}
