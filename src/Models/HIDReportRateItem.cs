/*
 * Pairs a display title with a report rate for binding, and raises PropertyChanged only when
 * OnPropertyChanged is called.
 */
using logi.hidppio;
using System.ComponentModel;

namespace OnboardMemoryManager.Models
{
    public class ReportRateItem
    {
        public string Title { get; set; }
        /// <summary>
        /// Setting Rate or Title directly raises no change notification.
        /// </summary>
        public logi.hidppio.ReportRate Rate { get; set; }
    }

    public class HIDReportRateItem : ReportRateItem, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            // The null-conditional invoke makes this a no-op when nobody is listening.
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public HIDReportRateItem(HIDProfile hidProfile, string title, logi.hidppio.ReportRate reportRate)
        {
            this.Rate = reportRate;
            this.Title = title;
        }
    }
}
