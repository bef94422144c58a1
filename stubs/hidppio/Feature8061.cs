// Stand-in for the device maker's HID++ library: simulated feature 0x8061, extended report rate.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace logi.hidppio
{
    /// <summary>An empty list of rates makes that set read as not valid.</summary>
    public class Feature8061 : HIDDeviceFeature
    {
        private readonly ReportRates _supported_wired;
        private readonly ReportRates _supported_wireless;
        private readonly ReportRates _wired;
        private readonly ReportRates _wireless_supported_rates;

        public Feature8061(IEnumerable<ReportRateExtended> supportedWired, IEnumerable<ReportRateExtended> supportedWireless,
            IEnumerable<ReportRateExtended> wired, IEnumerable<ReportRateExtended> wirelessSupportedRates) : base(0x8061)
        {
            _supported_wired = new ReportRates(supportedWired);
            _supported_wireless = new ReportRates(supportedWireless);
            _wired = new ReportRates(wired);
            _wireless_supported_rates = new ReportRates(wirelessSupportedRates);
        }

        public Task<ReportRates> GetChangeReportRateSupportedWired()
        {
            return Task.FromResult(_supported_wired);
        }

        public Task<ReportRates> GetChangeReportRateSupportedWireless()
        {
            return Task.FromResult(_supported_wireless);
        }

        /// <summary>The wired rates in effect ("actual").</summary>
        public Task<ReportRates> GetChangeReportRateWired()
        {
            return Task.FromResult(_wired);
        }

        public Task<ReportRates> GetChangeReportRateWirelessSupportedRates()
        {
            return Task.FromResult(_wireless_supported_rates);
        }
    }
}
