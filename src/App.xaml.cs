/*
 * Sets up the two app-wide controllers that pages reach through Application.Current. It gives
 * ObservableObject the UI dispatcher, shows a message box for exceptions on the UI thread, and
 * disposes the devices controller when the app exits.
 */
namespace OnboardMemoryManager
{
    using System.Windows;
    using Controllers;
    using Calbelia.ComponentModel;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public readonly LocalesController LocalesControllerInstance = new LocalesController();

        public readonly DevicesController DevicesControllerInstance;

        public App()
        {
            // Assigned before the DevicesController is built, so the static is already set for
            // anything that constructor creates.
            ObservableObject.Dispatcher = this.Dispatcher;
            this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;

       
            this.DevicesControllerInstance = new DevicesController(this.Dispatcher);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            this.DevicesControllerInstance.Dispose();
            base.OnExit(e);
        }

        void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            var exceptionMessage = $"An unhandled exception occurred: {e.Exception.Message}";
            // Handled is left false, so once the box is closed the exception still takes WPF's
            // default unhandled path.
            MessageBox.Show(exceptionMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }
}
