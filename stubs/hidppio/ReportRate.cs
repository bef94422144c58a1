// Stand-in for the device maker's HID++ library: the report-rate values and the simulated sets of them.
using System.Collections.Generic;

namespace logi.hidppio
{
    /// <summary>A legacy report rate, in milliseconds per report.</summary>
    public enum ReportRate
    {
        REPORT_RATE_125 = 8,
        REPORT_RATE_250 = 4,
        REPORT_RATE_500 = 2,
        REPORT_RATE_1000 = 1,
    }

    /// <summary>An extended report rate, by its index in the extended rate list (bit n of a rate mask).</summary>
    public enum ReportRateExtended
    {
        REPORT_RATE_USB_8MS = 0,
        REPORT_RATE_USB_4MS = 1,
        REPORT_RATE_USB_2MS = 2,
        REPORT_RATE_USB_1MS = 3,
        REPORT_RATE_USB_X2 = 4,
        REPORT_RATE_USB_X4 = 5,
        REPORT_RATE_USB_X8 = 6,

        REPORT_RATE_EXT_125 = REPORT_RATE_USB_8MS,
        REPORT_RATE_EXT_250 = REPORT_RATE_USB_4MS,
        REPORT_RATE_EXT_500 = REPORT_RATE_USB_2MS,
        REPORT_RATE_EXT_1000 = REPORT_RATE_USB_1MS,
    }

    /// <summary>A set of report rates as a simulated device reports it (read-only); an empty set is not valid.</summary>
    public class ReportRates
    {
        private readonly HashSet<ReportRate> _rates = new HashSet<ReportRate>();
        private readonly HashSet<ReportRateExtended> _extended = new HashSet<ReportRateExtended>();

        public ReportRates()
        {
        }

        public ReportRates(IEnumerable<ReportRate> rates)
        {
            _rates.UnionWith(rates);
        }

        public ReportRates(IEnumerable<ReportRateExtended> rates)
        {
            _extended.UnionWith(rates);
        }

        public bool isValid()
        {
            return _rates.Count > 0 || _extended.Count > 0;
        }

        public bool hasReportRate(ReportRate rate)
        {
            return _rates.Contains(rate);
        }

        public bool hasReportRate(ReportRateExtended rate)
        {
            return _extended.Contains(rate);
        }
    }
}
