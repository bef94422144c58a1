/*
 * Shows the button assignments of an HIDProfile and rebinds the list between its normal and
 * G-shift collections. When the profile changes, the control moves its handlers from the old
 * profile and feature to the new ones. It can also listen for a single mouse button release
 * through Feature8110. On that release it pulses the matching row's background, scrolls the row
 * into view and ends the listening. The ProfileModel setter fills _profileModel and _f8110
 * together, and the spy depends on both; the pulse timer comes from the Loaded handler, so it
 * exists only after the control has loaded. Rows are also disabled while another row locks the
 * interface, and a profile cycle warning popup opens and closes on hover delays.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using logi.hidppio;

using OnboardMemoryManager.Helpers;
using OnboardMemoryManager.Models;
using Action = System.Action;

namespace OnboardMemoryManager.Components
{
    /// <summary>
    /// Logique d'interaction pour assignments.xaml
    /// </summary>
    public partial class Assignments : UserControl
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for bindings that watch this control, such as those on
        /// MouseButtonSpyActive and ProfileCycleWarning.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Pulses the highlighted row. It is created in the Loaded handler, started by a button
        /// release and stopped by stopAnimation.
        /// </summary>
        DispatcherTimer _animationCycleTimer;
        bool _mouseButtonSpyActive = false;

        Feature8110 _f8110 = null;

        /// <summary>
        /// Sends values that arrive through the dependency property, for example from a XAML
        /// binding, back through the CLR setter so that they get the same rebinding and handler
        /// swap as a direct set.
        /// </summary>
        static void onProfileModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Assignments).ProfileModel = e.NewValue as Models.Profile;
        }

        public static DependencyProperty ProfileModelProperty = DependencyProperty.Register("ProfileModel", typeof(Models.Profile), typeof(Assignments), new PropertyMetadata(null, onProfileModelPropertyChanged));
        Models.Profile _profileModel = null;
        public Models.Profile ProfileModel
        {
            get 
            { 
                return GetValue(ProfileModelProperty) as Models.Profile;
            }
            set
            {
                // The check uses the backing field, not the dependency property value, because the
                // field still holds the old profile whose handlers must be detached.
                if (value != _profileModel)
                {
                    SetValue(ProfileModelProperty, value);

                    // Any running spy is stopped while _profileModel still points at the old
                    // device, because stopMouseButtonSpy reads the device from that field.
                    this.stopMouseButtonSpy();

                    if (_profileModel != null)
                    {
                        var hidProfile = _profileModel as HIDProfile;
                        if (hidProfile != null)
                        {
                            hidProfile.AssignmentActionListChanged -= this.onAssignmentActionListChanged;
                        }

                        if (_f8110 != null)
                        {
                            _f8110.OnMouseButtonUp -= this.onMouseButtonSpyButtonUp;
                        }
                    }

                    // The feature handle belongs to the old device. Clearing it means a new
                    // profile without a connected device leaves no handle behind.
                    _f8110 = null;

                    _profileModel = value;

                    var newHIDProfile = _profileModel as HIDProfile;
                    if (newHIDProfile != null)
                    {
                        // The item source follows the current GShift value, so a profile set while
                        // GShift is true lists GShiftAssignments.
                        var assignmentBinding = new Binding(GShift ? "GShiftAssignments" : "Assignments");
                        assignmentBinding.Mode = BindingMode.TwoWay;
                        assignmentBinding.Source = newHIDProfile;

                        Assignments_List.SetBinding(ItemsControl.ItemsSourceProperty, assignmentBinding);

                        (_profileModel as HIDProfile).AssignmentActionListChanged += onAssignmentActionListChanged;

                        var hidDevice = _profileModel.Device as HIDDevice;
                        if (hidDevice != null && hidDevice.IsConnected)
                        {
                            // The feature is looked up only here, and only when the device is
                            // connected at this moment. startMouseButtonSpy relies on this handle.
                            var f8110 = hidDevice.HidppDeviceHandle.GetFeature<Feature8110>();
                            _f8110 = f8110;
                            f8110.OnMouseButtonUp += this.onMouseButtonSpyButtonUp;
                        }
                    }

                    OnPropertyChanged("ProfileModel");
                }
            }
        }

        /// <summary>
        /// Keeps the row's Assignment view in step with its model entry. If the row's container has
        /// not been generated, the lookup returns null and the update is skipped.
        /// </summary>
        void onAssignmentActionListChanged(object sender, Controllers.Assignment.AssignmentActionListChangedEventArgs e)
        {
            // View indexes start at 1, model indexes at 0
            var index = (sender as Controllers.Assignment).VisibleIndex - 1;
            var item = (ComponentTreeTraversers.FindVisualChild<Assignment>(Assignments_List.ItemContainerGenerator.ContainerFromIndex(index)));

            if (item == null)
            {
                return;
            }

            item.SelectedValue = e.Action;
            item.IsRecording = e.IsRecording;

            // The warning can depend on the actions just changed, so its bindings are told to
            // re-read it.
            OnPropertyChanged("ProfileCycleWarning");
        }

        static void onGShiftPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Assignments).GShift = (bool)e.NewValue;
        }

        /// <summary>
        /// No default value is given, so the bool property defaults to false, which means the
        /// normal Assignments list is used.
        /// </summary>
        public static DependencyProperty GShiftProperty = DependencyProperty.Register("GShift", typeof(bool), typeof(Assignments), new PropertyMetadata(onGShiftPropertyChanged));
        public bool GShift
        {
            get 
            {
                return (bool)GetValue(GShiftProperty);
            }
            // Runs on every set, including a set to the current value. Each set rebuilds the
            // binding, and when no HIDProfile is loaded the binding waits for the ProfileModel
            // setter.
            set
            {
                SetValue(GShiftProperty, value);

                HIDProfile hidP = _profileModel as HIDProfile;
                if (hidP != null)
                {
                    var assignmentBinding = new Binding(GShift ? "GShiftAssignments" : "Assignments");
                    assignmentBinding.Mode = BindingMode.TwoWay;
                    assignmentBinding.Source = hidP;

                    Assignments_List.SetBinding(ItemsControl.ItemsSourceProperty, assignmentBinding);
                }
            }
        }

        /// <summary>
        /// The setter stores nothing. The field is set only when start succeeds and cleared by any
        /// stop of an active spy, so the value read back may differ from the one set.
        /// </summary>
        public bool MouseButtonSpyActive
        {
            get
            {
                return _mouseButtonSpyActive;
            }
            set
            {
                if (value)
                {
                    this.startMouseButtonSpy();
                }
                else
                {
                    this.stopMouseButtonSpy();
                }
            }
        }

        /// <summary>
        /// With a step of 0.05, oscillationValue climbs from 0 to 1 in 20 ticks and then falls
        /// back, reversing at each bound.
        /// </summary>
        const float osciallationMax = 1.0f;
        const float osciallationMin = 0.0f;
        const float osciallationStep = 0.05f;
        float oscillationValue = 0.0f;
        float oscillationDirection = 1.0f;

        /// <summary>
        /// A one-based row number taken from the device's button value. Zero means no row is
        /// highlighted.
        /// </summary>
        int _highlightedMouseButton = 0;

        Popup _currentPopup = null;
        DispatcherTimer _popupOpenTimer = null;
        DispatcherTimer _popupClosedTimer = null;

        public Assignments()
        {
            InitializeComponent();
            
            Loaded += this.onAssignmentsLoaded;

            this.AddHandler(MainWindow.OnInterfaceShouldLockEvent, new RoutedEventHandler(this.onInterfaceShouldLock));
            this.AddHandler(MainWindow.OnInterfaceShouldUnlockEvent, new RoutedEventHandler(this.onInterfaceShouldUnlock));
        }

        /// <summary>
        /// Stops a spy that is still running when the control is collected.
        /// </summary>
        ~Assignments()
        {
            if (_mouseButtonSpyActive)
            {
                stopMouseButtonSpy();
            }
        }

        /// <summary>
        /// Disables every generated row except the one that holds the Assignment raising the event,
        /// so only that row stays usable. Rows without a container are skipped.
        /// </summary>
        void onInterfaceShouldLock(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                for (int i = 0; i < Assignments_List.Items.Count; i++)
                {
                    var child = Assignments_List.ItemContainerGenerator.ContainerFromIndex(i) as ContentPresenter;
                    if (child != null && ComponentTreeTraversers.FindVisualChild<Assignment>(child) != e.OriginalSource)
                    {
                        child.IsEnabled = false;
                    }
                }
            }));
        }

        /// <summary>
        /// Re-enables every generated row, whichever row asked for the lock.
        /// </summary>
        void onInterfaceShouldUnlock(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                for (int i = 0; i < Assignments_List.Items.Count; i++)
                {
                    var child = Assignments_List.ItemContainerGenerator.ContainerFromIndex(i) as ContentPresenter;
                    if (child != null)
                    {
                        child.IsEnabled = true;
                    }
                }
            }));
        }

        /// <summary>
        /// Creates the pulse timer without starting it. Nothing runs until a mouse button release
        /// starts it.
        /// </summary>
        void onAssignmentsLoaded(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            if (app == null)
            {
                return;
            }

            // A timer from an earlier load may still be pulsing. It is stopped before it is
            // replaced, or it would tick on.
            _animationCycleTimer?.Stop();
            _animationCycleTimer = new DispatcherTimer(DispatcherPriority.Render, app.Dispatcher);
            _animationCycleTimer.Tick += this.animationCycleTick;
            // Use a period of 66 millisec, which is lower than 60hz
            _animationCycleTimer.Interval = new TimeSpan(0, 0, 0, 0, 66);
        }

        /// <summary>
        /// The alpha follows sin(value·π), so it is 0 at both bounds and highest at 0.5. For
        /// example, at 0.25 the alpha is 256·0.707, which truncates to 181. The RGB values come
        /// from the Color.Primary.500 resource.
        /// </summary>
        void animationCycleTick(object sender, EventArgs e)
        {
            oscillationValue += osciallationStep * oscillationDirection;

            if (oscillationValue >= osciallationMax)
            {
                oscillationDirection = -1.0f;
            }
            else if (oscillationValue <= osciallationMin)
            {
                oscillationDirection = 1.0f;
            }

            var highlightColorStart = (Color)Application.Current.Resources["Color.Primary.500"];
            Color highlightColorEnd = Color.FromArgb((byte)(256.0 * Math.Sin(oscillationValue * Math.PI)), highlightColorStart.R, highlightColorStart.G, highlightColorStart.B);

            setHighlightedMouseButtonColor(highlightColorEnd);
        }

        /// <summary>
        /// Removes the highlight before the button index is cleared, since
        /// setHighlightedMouseButton does nothing once the index is 0. It then resets the
        /// oscillation so the next pulse starts transparent and rising.
        /// </summary>
        void stopAnimation()
        {
            _animationCycleTimer.Stop();
            
            Dispatcher.Invoke((Action)(() =>
            {
                setHighlightedMouseButtonColor(Colors.Transparent);
            }));

            _highlightedMouseButton = 0;
            oscillationValue = 0.0f;
            oscillationDirection = 1.0f;
        }

        /// <summary>
        /// Paints the first Grid inside the highlighted row's container. The one-based index is
        /// converted to the generator's zero-based one.
        /// </summary>
        void setHighlightedMouseButtonColor(Color color)
        {
            if (_highlightedMouseButton > 0)
            {
                var child = Assignments_List.ItemContainerGenerator.ContainerFromIndex(_highlightedMouseButton - 1) as ContentPresenter;
                if (child != null)
                {
                    var control = ComponentTreeTraversers.FindVisualChild<Grid>(child);
                    if (control != null)
                    {
                        control.Background = new SolidColorBrush(color);
                    }
                }
            }
        }

        /// <summary>
        /// 1320 ms equals 20 ticks of 66 ms, which is the time oscillationValue takes to go from 0
        /// to 1. The highlight therefore fades in and out once before it is cleared.
        /// </summary>
        public async Task animationTimeout()
        {
            await Task.Delay(1320);
            stopAnimation();
        }

        /// <summary>
        /// Starts the spy only when a profile is set, its device is connected and the setter
        /// obtained the feature handle. Otherwise the flag stays false and no change is raised.
        /// </summary>
        public void startMouseButtonSpy()
        {
            if (_profileModel == null)
            {
                return;
            }

            if (!_mouseButtonSpyActive)
            {
                HIDDevice hidDevice = _profileModel.Device as HIDDevice;
                if (hidDevice != null && hidDevice.IsConnected)
                {
                    if (_f8110 != null)
                    {
                        _f8110.StartSpy();
                        _mouseButtonSpyActive = true;
                        OnPropertyChanged("MouseButtonSpyActive");
                    }
                }
            }
        }

        /// <summary>
        /// Tells the device to stop only if it is still connected and a feature handle exists.
        /// </summary>
        void stopMouseButtonSpy()
        {
            if (_profileModel == null)
            {
                return;
            }

            if (_mouseButtonSpyActive)
            {
                HIDDevice hidDevice = _profileModel.Device as HIDDevice;
                if (hidDevice != null && hidDevice.IsConnected)
                {
                    if (_f8110 != null)
                    {
                        _f8110.StopSpy();
                    }
                }
                // Cleared even when the device is gone, or the spy could never start again.
                _mouseButtonSpyActive = false;
                OnPropertyChanged("MouseButtonSpyActive");
            }
        }

        /// <summary>
        /// Handles a single release. Releases that arrive when no spy is active are ignored.
        /// </summary>
        void onMouseButtonSpyButtonUp(int button)
        {
            if (!_mouseButtonSpyActive)
            {
                return;
            }

            // Clears any earlier highlight and resets the oscillation before the new button is
            // stored and the timer restarts.
            stopAnimation();

            _highlightedMouseButton = button;

            _animationCycleTimer.Start();

            // The timeout runs on its own task, so this handler returns without waiting 1320 ms.
            Task.Factory.StartNew(async () =>
            {
                await this.animationTimeout();
            });

            // The spy is stopped after one button is caught, so each start reports just one
            // release.
            stopMouseButtonSpy();

            // Dispatcher.Invoke runs the scroll on the control's dispatcher thread, where the item
            // containers live.
            Dispatcher.Invoke((Action)(() =>
            {
                var child = Assignments_List.ItemContainerGenerator.ContainerFromIndex(button - 1) as ContentPresenter;
                if (child != null)
                {
                    child.BringIntoView();
                }
            }));
        }

        /// <summary>
        /// Opens the warning popup only after the pointer has stayed 200 ms. Each new hover stops
        /// the pending timer and restarts the countdown.
        /// </summary>
        void onLaunchCycleProfileWarning(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            if (app == null)
            {
                return;
            }

            if (_popupOpenTimer != null)
            {
                // Close existing timer
                _popupOpenTimer.Stop();
            }

            _popupOpenTimer = new DispatcherTimer(DispatcherPriority.Render, app.Dispatcher);
            _popupOpenTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            _popupOpenTimer.Tick += (object tsender, EventArgs te) => 
            { 
                // sender is the element that raised the hover, and openPopup uses it to find the
                // row whose popup should open.
                this.openPopup(sender);

                if (_popupOpenTimer != null)
                {
                    _popupOpenTimer.Stop();
                    _popupOpenTimer = null;
                }
            };

            _popupOpenTimer.Start();
        }

        /// <summary>
        /// Leaving before the 200 ms delay ends cancels the pending open. A popup that is already
        /// open is left alone.
        /// </summary>
        void onCycleProfileWarningMouseLeave(object sender, RoutedEventArgs e)
        {
            if (_popupOpenTimer != null)
            {
                // Close existing timer
                _popupOpenTimer.Stop();

                _popupOpenTimer = null;
            }
        }

        /// <summary>
        /// Only one warning popup is open at a time. Any other popup is closed first, then the
        /// popup in the sender's row is opened.
        /// </summary>
        void openPopup(object sender)
        {
            var owningContainerPres = ComponentTreeTraversers.FindParent<ContentPresenter>(sender as DependencyObject);
            if (owningContainerPres == null)
            {
                return;
            }

            if (_currentPopup != null)
            {
                _currentPopup.IsOpen = false;
                _currentPopup = null;
            }

            _currentPopup = ComponentTreeTraversers.FindVisualChild<Popup>(owningContainerPres);
            if (_currentPopup == null)
            {
                // Not found; abort
                return;
            }

            // A close countdown still pending from an earlier hover is cancelled, so it cannot
            // close the popup opened here.
            if (_popupClosedTimer != null)
            {
                _popupClosedTimer.Stop();
                _popupClosedTimer = null;
            }

            if (_currentPopup.IsOpen)
            {
                return;
            }

            // With StaysOpen false, a click outside the popup also closes it.
            _currentPopup.StaysOpen = false;
            _currentPopup.IsOpen = true;

            // The handlers below are attached each time the popup opens, to the element named
            // popupContent.
            var popupContent = LogicalTreeHelper.FindLogicalNode(_currentPopup, "popupContent") as FrameworkElement;
            popupContent.MouseEnter += (object psender, MouseEventArgs pe) =>
            {
                if (_popupClosedTimer != null)
                {
                    _popupClosedTimer.Stop();
                    _popupClosedTimer = null;
                }
            };
            // The close countdown starts only when the pointer has left both the popup and the
            // row's warning icon, which is the first Rectangle in the row. Moving back onto the
            // icon keeps the popup open.
            popupContent.MouseLeave += (object psender, MouseEventArgs pe) =>
            {
                var pres = ComponentTreeTraversers.FindParent<ContentPresenter>(_currentPopup);
                if (pres == null)
                {
                    // Invalid state! Abort
                    return;
                }

                var warningIcon = ComponentTreeTraversers.FindVisualChild<Rectangle>(pres);
                if (warningIcon == null)
                {
                    return;
                }

                if (!warningIcon.IsMouseOver)
                {
                    this.startPopupCloseTimer();
                }
            };

            // Closing the popup by any route cancels a pending close countdown.
            _currentPopup.Closed += (object psender, EventArgs pe) => 
            {
                if (_popupClosedTimer != null)
                {
                    _popupClosedTimer.Stop();
                    _popupClosedTimer = null;
                }
            };
        }

        /// <summary>
        /// Moving onto the popup's close area cancels a pending close countdown.
        /// </summary>
        void onCloseCycleProfileWarningPopupMouseEnter(object sender, RoutedEventArgs e)
        {
            if (_popupClosedTimer != null)
            {
                _popupClosedTimer.Stop();
                _popupClosedTimer = null;
            }
        }

        /// <summary>
        /// Closes the current popup after 500 ms unless something cancels the timer first. A new
        /// call stops the old timer and starts a fresh one.
        /// </summary>
        void startPopupCloseTimer()
        {
            App app = Application.Current as App;
            if (app == null)
            {
                return;
            }

            if (_popupClosedTimer != null)
            {
                // Close existing timer
                _popupClosedTimer.Stop();
            }

            _popupClosedTimer = new DispatcherTimer(DispatcherPriority.Render, app.Dispatcher);
            _popupClosedTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            _popupClosedTimer.Tick += (object tsender, EventArgs te) => 
            {
                if (_currentPopup != null)
                {
                    _currentPopup.IsOpen = false;
                    _currentPopup = null;
                }

                // Closing the popup runs its Closed handler, which may already have dropped the
                // timer.
                _popupClosedTimer?.Stop();
                _popupClosedTimer = null;
            };

            _popupClosedTimer.Start();
        }

        /// <summary>
        /// Handles the popup's action. The row's Controllers.Assignment is taken from the sender's
        /// DataContext and asked to clear its profile cycle warning, then the popup is closed.
        /// </summary>
        void onCycleProfileWarningActionClick(object sender, RoutedEventArgs e)
        {
            var context = sender as FrameworkContentElement;
            if (context == null)
            {
                return;
            }

            var assignment = context.DataContext as Controllers.Assignment;
            if (assignment == null)
            {
                return;
            }

            assignment.FixProfileCycleWarning();

            if (_currentPopup != null)
            {
                _currentPopup.IsOpen = false;
                _currentPopup = null;
            }
        }
    }
}
