/*
 * Hosts the app's navigation frame and the window chrome commands. Pages raise the
 * OnInterfaceShouldLock and OnInterfaceShouldUnlock routed events, which bubble up to this window.
 * The window then toggles a flag that Frame_Navigating checks to cancel navigation; when
 * navigation is allowed, the incoming page slides in. Key presses are collected into a string, and
 * when they match a fixed sequence the logo spins.
 */
namespace OnboardMemoryManager
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;
    using Controllers;
    using Helpers;
    using Messages;
    using ViewModels;
    using Views.Controls;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Bubble routing lets any element inside the window raise these events and reach the
        /// handlers added in the constructor.
        /// </summary>
        public static readonly RoutedEvent OnInterfaceShouldLockEvent = EventManager.RegisterRoutedEvent("OnInterfaceShouldLock", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainWindow));
        public static readonly RoutedEvent OnInterfaceShouldUnlockEvent = EventManager.RegisterRoutedEvent("OnInterfaceShouldUnlock", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainWindow));

        public event RoutedEventHandler OnInterfaceShouldLock
        {
            add { AddHandler(OnInterfaceShouldLockEvent, value); }
            remove { RemoveHandler(OnInterfaceShouldLockEvent, value); }
        }

        public event RoutedEventHandler OnInterfaceShouldUnlock
        {
            add { AddHandler(OnInterfaceShouldUnlockEvent, value); }
            remove { RemoveHandler(OnInterfaceShouldUnlockEvent, value); }
        }

        private bool _navigationEnabled = true;

        public MainWindow()
        {
            this.InitializeComponent();

            // Binding the standard SystemCommands lets the custom chrome buttons close, minimize,
            // maximize and restore the window. Maximize and restore share OnCanResizeWindow.
            this.CommandBindings.Add(new CommandBinding(System.Windows.SystemCommands.CloseWindowCommand, this.OnCloseWindow));
            this.CommandBindings.Add(new CommandBinding(System.Windows.SystemCommands.MaximizeWindowCommand, this.OnMaximizeWindow, this.OnCanResizeWindow));
            this.CommandBindings.Add(new CommandBinding(System.Windows.SystemCommands.MinimizeWindowCommand, this.OnMinimizeWindow, this.OnCanMinimizeWindow));
            this.CommandBindings.Add(new CommandBinding(System.Windows.SystemCommands.RestoreWindowCommand, this.OnRestoreWindow, this.OnCanResizeWindow));
            this.AddHandler(OnInterfaceShouldLockEvent, new RoutedEventHandler(onInterfaceShouldLock));
            this.AddHandler(OnInterfaceShouldUnlockEvent, new RoutedEventHandler(onInterfaceShouldUnlock));
            KeyDown += Keypress_Handler;

            // Restore_Click reuses MainWindow as a dialog shell, so only the main window opens
            // DevicePage and hosts the share-code dialog, where navigation does not unload it.
            if (Application.Current.MainWindow == this)
            {
                this.Navigation_Frame.Navigate(new Uri("DevicePage.xaml", UriKind.Relative));
                this.HITSDialogControl.DataContext = new HITSDialogViewModel();
            }
        }

        private void onInterfaceShouldLock(object sender, RoutedEventArgs e)
        {
            // Locks are not counted, so one unlock clears any number of earlier locks.
            this._navigationEnabled = false;
        }

        private void onInterfaceShouldUnlock(object sender, RoutedEventArgs e)
        {
            this._navigationEnabled = true;
        }

        private void Frame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // While locked, every navigation is cancelled, Back included.
            if (!this._navigationEnabled)
            {
                e.Cancel = true;
                return;
            }
            var slideAnimation = new ThicknessAnimation();
            slideAnimation.Duration = TimeSpan.FromSeconds(0.3);
            slideAnimation.DecelerationRatio = 0.7;
            slideAnimation.To = new Thickness(0, 0, 0, 0);
             
            // A new page starts with a left margin of 500 and eases to zero, so it slides in from
            // the right. A Back navigation starts with the page shifted 500 to the left.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                slideAnimation.From = new Thickness(500, 0, 0, 0);
            }
            else if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                slideAnimation.From = new Thickness(-500, 0, 500, 0);
            }
            // Other modes, such as Forward or Refresh, leave From unset, so the margin animates
            // from its current value to zero. Null content gets no animation.
            if (e.Content != null)
            {
                (e.Content as Page).BeginAnimation(MarginProperty, slideAnimation);
            }
        }

        private void Keypress_Handler(object sender, KeyEventArgs e)
        {
            this.BazeHandler(e);
        }

        private void BrowseBackCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.Navigation_Frame.CanGoBack)
            {
                this.Navigation_Frame.GoBack();
            }
        }

        private void BrowseForwardCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.Navigation_Frame.CanGoForward)
            {
                this.Navigation_Frame.GoForward();
            }
        }

        /// <summary>
        /// Compared as text against the decimal values of the Key enum for each press, joined
        /// together.
        /// </summary>
        private const string baze = "24242626232523254544";
        private string typedKeys;

        /// <summary>
        /// Example with keys whose values are 10 and 5: typedKeys goes from "10" to "105". It is
        /// kept while it is a prefix of baze. The first mismatch empties it, and the key that
        /// caused the mismatch is not kept as the start of a new try.
        /// </summary>
        private void BazeHandler(KeyEventArgs e)
        {
            // typedKeys starts null, and concatenation treats null as empty, so the first key gives just
            // its number.
            this.typedKeys += ((int)e.Key).ToString();

            if (baze == typedKeys)
            {
                this.OnBaze();
            }
            else
            {
                if (!baze.StartsWith(typedKeys))
                    typedKeys = "";
            }
        }

        public void DisplaySettingsPage()
        {
            // Returns early when the settings page is already shown, or when any back-stack item
            // is a SettingsPage.
            if (Navigation_Frame.Content is SettingsPage)
                return;
            if(Navigation_Frame.BackStack != null)
                foreach (var page in Navigation_Frame.BackStack)
                {
                    if (page is SettingsPage) return;
                }

                // Runs whether or not BackStack is null; the indentation does not tie it to the
                // if.
                Navigation_Frame.Navigate(new SettingsPage());
        }

        public void NavigateBack()
        {
            if (Navigation_Frame.CanGoBack)
            {
                Navigation_Frame.GoBack();
            }
        }
        private void OnBaze()
        {
            // Searches the application's main window, which need not be this window, for an Image
            // named GLogoMain.
            Image logo = UIHelper.FindChild<Image>(Application.Current.MainWindow, "GLogoMain");

            Storyboard storyboard = new Storyboard();
            storyboard.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 500));

            DoubleAnimation doubleAnimation = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = storyboard.Duration
            };

            Storyboard.SetTarget(doubleAnimation, logo);
            // This path needs the image's RenderTransform to be a RotateTransform. The angle runs
            // from 0 to 360 over 500 ms, one full turn.
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));

            storyboard.Children.Add(doubleAnimation);
            storyboard.Begin();

            // Cleared so that the next key press starts a new sequence.
            this.typedKeys = "";
        }

        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Maximize and restore are enabled only for CanResize or CanResizeWithGrip, while
            // minimize below is also allowed with CanMinimize.
            e.CanExecute = this.ResizeMode == System.Windows.ResizeMode.CanResize || this.ResizeMode == System.Windows.ResizeMode.CanResizeWithGrip;
        }

        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.ResizeMode != ResizeMode.NoResize;
        }

        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            System.Windows.SystemCommands.CloseWindow(this);
        }

        private void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            System.Windows.SystemCommands.MaximizeWindow(this);
        }

        private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            System.Windows.SystemCommands.MinimizeWindow(this);
        }

        private void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
            System.Windows.SystemCommands.RestoreWindow(this);
        }

        private void Navigation_Frame_Navigated(object sender, NavigationEventArgs e)
        {
           
        }

        private void Application_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other buttons are ignored.
            if(e.ChangedButton == MouseButton.Left)
            this.DragMove();
        }
    }
}
