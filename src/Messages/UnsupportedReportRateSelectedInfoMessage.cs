using logi.hidppio;
using OnboardMemoryManager.Models;

namespace OnboardMemoryManager.Messages
{
    /// <summary>
    /// Message telling that a profile's stored report rate was unsupported and replaced with
    /// NewRate.
    /// </summary>
    public class UnsupportedReportRateSelectedInfoMessage
    {
        public HIDProfile Profile { get; set; }

        public ReportRate NewRate { get; set; }

        public bool IsWireless { get; set; }

        public UnsupportedReportRateSelectedInfoMessage(HIDProfile profile, ReportRate newRate, bool isWireless)
        {
            Profile = profile;
            NewRate = newRate;
            IsWireless = isWireless;
        }
    }
}
