/*
 * Pairs a display title with an extended report rate value for binding. The subclass constructor
 * fills both and keeps the profile it is given.
 */
using logi.hidppio;
using System.ComponentModel;

namespace OnboardMemoryManager.Models
{
    public class ReportRateExtItem
    {
        public string Title { get; set; }
        public logi.hidppio.ReportRateExtended ReportRateExt { get; set; }
    }

    public class HIDReportRateExtItem : ReportRateExtItem, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires only for the names passed in; setting Title or ReportRateExt does not raise it by
        /// itself.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private HIDProfile _hidProfile;

        public HIDReportRateExtItem(HIDProfile hidProfile, string title, logi.hidppio.ReportRateExtended reportRateExt)
        {
            this._hidProfile = hidProfile;
            this.Title = title;
            this.ReportRateExt = reportRateExt;
        }
    }
}
