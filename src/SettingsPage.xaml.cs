/*
 * Backs the settings page. It fills the locale combo and the current locale from the app's
 * LocalesController, sends the user's locale changes back to it, and builds version-stamped and
 * brand-specific link URIs from string resources. The initialized flag turns true on the first
 * Loaded event, so the constructor's own locale assignment neither calls SetLocale nor navigates
 * back. After load, choosing a locale sets it through the SelectedLocale setter, and
 * OnLocaleSelected returns the main window's frame to the previous page.
 */
namespace OnboardMemoryManager
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;
    using Helpers;
    using OnboardMemoryManager.Properties;

    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : Page, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// False until the first Loaded event. It guards both SetLocale and the navigate-back in
        /// OnLocaleSelected.
        /// </summary>
        private bool initialized = false;
        public string SelectedLocaleValue = null;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string SelectedLocale
        {
            get => SelectedLocaleValue;
            set
            {
                if (SelectedLocaleValue != value)
                {
                    SelectedLocaleValue = value;
                    // Skipped while constructing, so putting the saved locale into the combo does
                    // not apply it again.
                    if (initialized)
                    {
                        // Only an unknown culture is caught and written to the console; any other
                        // exception from SetLocale propagates to the caller.
                        try
                        {
                            (Application.Current as App).LocalesControllerInstance.SetLocale(value);
                        }
                        catch (CultureNotFoundException e)
                        {
                            System.Console.WriteLine("Unexpected error setting culture. " + e.ToString());
                        }
                    }
                    this.OnPropertyChanged("SelectedLocale");
                }
            }
        }

        public static string CurrentVersion
        {
            get
            {
                System.Version appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                return string.Format($"{appVersion.Major}.{appVersion.Minor}.{appVersion.Build}");
            }
        }

        public static System.Uri UpdateURI
        {
            get
            {
                // The resource key is the brand prefix plus a fixed suffix, so each brand has its
                // own update link.
                var url = Properties.Resources.ResourceManager.GetString(RegionalHelpers.Brand + "_Update_URL");
                // ParseQueryString on an empty string gives an empty collection whose ToString
                // URL-encodes its pairs, so the result has the form url?version=1.2.3.
                var query = HttpUtility.ParseQueryString(string.Empty);
                query.Add("version", CurrentVersion);
                return new System.Uri($"{url}?{query}");
            }
        }

        public static System.Uri PrivacyURI
        {
            get => new System.Uri(Properties.Resources.ResourceManager.GetString(RegionalHelpers.Brand + "_Settings_Privacy_URL"));
        }

        public static System.Uri HostModeURI
        {
            get => new System.Uri(Properties.Resources.ResourceManager.GetString(RegionalHelpers.Brand + "_Host_Mode_URL"));
        }

        public string VersionString
        {
            // Properties.Resources.Version is used as a composite format string and filled with
            // CurrentVersion.
            get => string.Format(Properties.Resources.Version, CurrentVersion);
        }
        #endregion

        #region Initialization

        public SettingsPage()
        {
            this.InitializeComponent();

            var app = Application.Current as App;
            LocaleCombo.ItemsSource = app.LocalesControllerInstance.Locales;
            // Runs before initialized is true, so this only stores the value and raises
            // PropertyChanged.
            SelectedLocale = app.LocalesControllerInstance.GetLocale();

            Loaded += OnLoaded;
        }
        #endregion

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribed at once, so later Loaded events, such as when the page is shown again,
            // do not run this again.
            Loaded -= OnLoaded;
            this.initialized = true;
        }

        public void OnLocaleSelected(object sender, SelectionChangedEventArgs e)
        {
            // Guarded like SelectedLocale, so the selection made while the page is being set up
            // does not navigate away.
            if (initialized)
            {
                var mainWindow = Application.Current.MainWindow as MainWindow;
                // Goes back only when the frame has history; otherwise the settings page stays
                // shown.
                if (mainWindow.Navigation_Frame.CanGoBack)
                {
                    mainWindow.Navigation_Frame.GoBack();
                }
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link's absolute URI to Process.Start. The event is marked handled so the
            // page's frame does not itself navigate to the link.
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void BackButton_Clicked(object sender, RoutedEventArgs e)
        {
            var mainWindow = Application.Current.MainWindow as MainWindow;
            mainWindow.NavigateBack();
        }
    }
}
