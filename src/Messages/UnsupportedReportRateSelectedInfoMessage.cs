using logi.hidppio;
using OnboardMemoryManager.Models;

namespace OnboardMemoryManager.Messages
{
    /// <summary>
    /// Message telling that a profile's stored report rate was unsupported and replaced. Only the
    /// profile is read (Profile shows the notice when it is on screen).
    /// </summary>
    public class UnsupportedReportRateSelectedInfoMessage
    {
        public HIDProfile Profile { get; set; }

        public UnsupportedReportRateSelectedInfoMessage(HIDProfile profile, ReportRate newRate, bool isWireless)
        {
            Profile = profile;
        }
    }
}
