/*
 * Code-behind for a confirmation page that does no work of its own: its Cancel and Restore button
 * handlers re-raise the clicks as CancelClicked and RestoreClick for whatever hosts the page.
 */
namespace OnboardMemoryManager
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for RestoreDefaultsConfirmationPage.xaml
    /// </summary>
    public partial class CustomConfirmationDialogPage : Page
    {
        public CustomConfirmationDialogPage()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler CancelClicked;      
        public event RoutedEventHandler RestoreClick;

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing.
            this.CancelClicked?.Invoke(this, e);
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            this.RestoreClick?.Invoke(this, e);
        }
    }
}
