/*
 * Drives a WPF page that lets the user choose a connected device, shows a pairing panel for a
 * receiver and, for a mouse, a profile picker with battery, connection, save, reset and restore
 * controls. OnPageLoaded binds the device combo to the application's DevicesController, subscribes
 * to its change events, starts it and restores the selection remembered in DevicePageSingleton.
 * One second later, device and receiver arrivals are allowed to change the selection and open the
 * pairing panel. Setting SelectedDevice moves the event subscriptions from the old device to the
 * new one and calls onDeviceSelected; after that, device PropertyChanged, profile-list and Loaded
 * events keep the battery, connection and profile views current. View switching goes through a few
 * helpers, several of which use Dispatcher.Invoke because they are also reached from background
 * tasks, and device writes run in Task.Run without the click handlers awaiting them.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using OnboardMemoryManager.Components;
using OnboardMemoryManager.Controllers;
using OnboardMemoryManager.Helpers;
using OnboardMemoryManager.Models;
using OnboardMemoryManager.Properties;
using Action = System.Action;
using Profile = OnboardMemoryManager.Models.Profile;

namespace OnboardMemoryManager
{
    /// <summary>
    /// The main landing page for the app. Displays the Profile component
    /// when a device is selected
    /// </summary>
    public partial class DevicePage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Created with the page and disposed in Dispose, which OnPageUnloaded calls after removing
        /// its event subscriptions.
        /// </summary>
        private readonly CancellationTokenSource _cancellation_token_source = new CancellationTokenSource();

        /// <summary>
        /// Releases the cancellation token source
        /// </summary>
        public void Dispose()
        {
            _cancellation_token_source.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DevicePage()
                {
            // InitializeComponent has to run first: every named element used below, such as
            // ProfileLoadingErrorView and PairingControl, is created by it.
            InitializeComponent();
            // The constructor runs on the page's own dispatcher thread, so this Invoke executes
            // the lambda synchronously, before the Loaded and Unloaded handlers below are
            // attached.
            Dispatcher.Invoke(() =>
                {
                // Builds the link used in the unsupported-format message; its target is
                // SettingsPage.UpdateURI, and a click goes through Hyperlink_RequestNavigate.
                var link = new Hyperlink(new Run(Properties.Resources.Settings_Update_Check));
                link.NavigateUri = SettingsPage.UpdateURI;
                link.RequestNavigate += Hyperlink_RequestNavigate;

                // The link takes the application's primary brush, a hand cursor and an underline
                // so it reads as clickable next to plain text.
                var brush = (Brush)Application.Current.Resources["ColorBrush.Primary"];
                link.Foreground = brush;
                link.Cursor = Cursors.Hand;
                link.TextDecorations = TextDecorations.Underline;
                // The resource text plus a trailing space is added before the link, so the two
                // inlines sit side by side.
                ProfileLoadingErrorView.TextContentControl.Inlines.Add(new Run(Properties.Resources.Device_Format_Not_Recognized + " "));
                ProfileLoadingErrorView.TextContentControl.Inlines.Add(link);
                ProfileLoadingErrorView.TextContentControl = new TextBlock() { Text = "" };
                });

            // Loaded and Unloaded work as a pair: every subscription OnPageLoaded makes is removed
            // again in OnPageUnloaded.
            Loaded += OnPageLoaded;
            Unloaded += OnPageUnloaded;
            // MainWindow's lock and unlock routed events reach this page through AddHandler; they
            // toggle IsInterfaceUnlocked and the Save and Reset buttons.
            AddHandler(MainWindow.OnInterfaceShouldLockEvent, new RoutedEventHandler(onInterfaceShouldLock));
            AddHandler(MainWindow.OnInterfaceShouldUnlockEvent, new RoutedEventHandler(onInterfaceShouldUnlock));
        }

        /// <summary>
        /// Triggers a lock of the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onInterfaceShouldLock(object sender, RoutedEventArgs e)
        {
            // Save and Reset are disabled directly here, regardless of dirty profiles;
            // refreshSaveResetButtons is what turns them back on.
            IsInterfaceUnlocked = false;
            Save_Btn.IsEnabled = false;
            Reset_Btn.IsEnabled = false;
        }

        /// <summary>
        /// Triggers an unlock of the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onInterfaceShouldUnlock(object sender, RoutedEventArgs e)
        {
            IsInterfaceUnlocked = true;
            // Unlocking does not simply re-enable the buttons: refreshSaveResetButtons recounts
            // dirty profiles, so with none dirty, or with no mouse selected, they stay disabled.
            refreshSaveResetButtons();
        }

        /// <summary>
        /// Handler upon page load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPageLoaded(object sender, RoutedEventArgs e)
                {
            // The controller is shared through App rather than owned by the page, which is why
            // OnPageUnloaded must detach these same handlers.
            DevicesController controller = (Application.Current as App).DevicesControllerInstance;
            // Id of the HID device chosen last time, written by OnDeviceSelected; null when the
            // last selection was not an HID device.
            string currentPageSelection = DevicePageSingleton.Instance.CurrentSelection;

            DeviceCombo.ItemsSource = controller;

            // Arrivals reported while the controller starts must not replace the restored
            // selection; OnDeviceListChanged ignores additions until the delayed task below sets
            // this flag again.
            _shouldRespondToDeviceArrival = false;

            // Handlers are attached before Start so that any collection change the controller
            // raises while starting reaches OnDeviceListChanged.
            controller.CollectionChanged += OnDeviceListChanged;
            controller.OnProfileModifiedStateChanged += onProfileModifiedStateChanged;
            PairingControl.OnFinish += onPairingFinished;

            controller.Start();

            Device device = null;
            // Looks for the HID device whose Id matches the remembered selection; if several
            // match, the last one in enumeration order wins. Without a match,
            // selectPreferredDevice picks a mouse, or else a receiver.
            if (controller.Count() > 0)
            {
                foreach (Device d in controller)
                {
                    var hidD = d as HIDDevice;
                    if (hidD != null)
                    {
                        if (hidD.Id == currentPageSelection)
                        {
                            device = d;
                        }
                    }
                }

                if(device != null)
                {
                    SelectedDevice = device;
                }
                else
                {
                    selectPreferredDevice();
                }
            }

            // StartNew with an async lambda returns as soon as the delay begins, so OnPageLoaded
            // does not wait. After one second the flag lets OnDeviceListChanged react to arrivals,
            // and a page that found no device at load tries to pick a preferred one now.
            Task.Factory.StartNew(async () =>
            {
                // collection load sequencing
                await Task.Delay(1000);

                _shouldRespondToDeviceArrival = true;
                if (SelectedDevice == null)
                {
                    selectPreferredDevice();
                }
            });

            // Chooses the configuration, no-devices or pairing view from the current combo
            // contents and selection.
            setPanelVisibility();

            // The receiver flag follows the same one-second delay. A receiver selected during that
            // window did not open the pairing panel in onDeviceSelected, so it is opened here
            // instead, on the UI thread.
            Task.Factory.StartNew(async () =>
            {
                // collection load sequencing
                await Task.Delay(1000);

                _shouldRespondToReceiverArrival = true;
                if (typeof(HIDReceiver).IsInstanceOfType(_selectedDevice))
                    {
                    Dispatcher.Invoke(new Action(() =>
                        {
                        WindowHelpers.CloseAllPopups();
                        setDeviceConfigurationVisibility(Visibility.Collapsed);
                        PairingControl.Visibility = Visibility.Visible;
                        }));
                    }
            });
        }

        /// <summary>
        /// Raised by the pairing control when it is done; returns to the configuration view, the
        /// reverse of what Pair_Click does.
        /// </summary>
        private void onPairingFinished(object sender, EventArgs e)
        {
            WindowHelpers.CloseAllPopups();
            setDeviceConfigurationVisibility(Visibility.Visible);
            PairingControl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Handler upon page unload. Removes what OnPageLoaded and the selected device subscribed,
        /// so a page that has left the frame no longer handles device events.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPageUnloaded(object sender, RoutedEventArgs e)
        {
            DevicesController controller = (Application.Current as App).DevicesControllerInstance;
            controller.CollectionChanged -= OnDeviceListChanged;
            controller.OnProfileModifiedStateChanged -= onProfileModifiedStateChanged;
            PairingControl.OnFinish -= onPairingFinished;
            unsubscribeSelectedDevice();
            Dispose();
        }

        /// <summary>
        /// Property that binds to the device selected in the UI drop down
        /// </summary>
        public static readonly DependencyProperty SelectedDeviceProperty = DependencyProperty.Register("SelectedDevice", typeof(Device), typeof(DevicePage), new PropertyMetadata(OnSelectedDevicePropertyChanged));
        /// <summary>
        /// Most recent device reported by OnDeviceListChanged while arrivals are honoured; used to
        /// reselect when the selected device is removed. Holds null if that item was not an
        /// HIDDevice.
        /// </summary>
        private Device _lastDevice = null;
        /// <summary>
        /// Backing field and change check for SelectedDevice; the getter returns this field, not
        /// the dependency property value.
        /// </summary>
        private Device _selectedDevice = null;
        /// <summary>
        /// When the dependency property is changed from outside, for example by a binding, the new
        /// value is routed through the CLR setter so subscriptions and UI updates happen in one
        /// place.
        /// </summary>
        private static void OnSelectedDevicePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as DevicePage).SelectedDevice = (Device)e.NewValue;
        }
        /// <summary>
        /// The currently selected device
        /// </summary>
        public Device SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                // Comparing against the field is what stops recursion: SetValue below fires
                // OnSelectedDevicePropertyChanged, which calls this setter again with the same
                // value and falls through here.
                if (_selectedDevice != value)
                {
                    // Must run before the field is overwritten, since unsubscribeSelectedDevice
                    // detaches from whatever _selectedDevice still holds.
                    unsubscribeSelectedDevice();

                    // Assigned before SetValue so the re-entrant call from the property-changed
                    // callback already sees the new value and does nothing.
                    _selectedDevice = value;

                    SetValue(SelectedDeviceProperty, value);

                    var hidD = _selectedDevice as HIDDevice;

                    OnPropertyChanged("SelectedDevice");
                    // A null or non-HID selection gets no subscriptions and no onDeviceSelected
                    // call, so the setter leaves the previous device's views as they were.
                    if (hidD != null)
                    {
                        // onDeviceSelected runs before the subscriptions below are made, and for a
                        // mouse behind a receiver it blocks on a compatibility check; device
                        // events raised in that time do not reach this page.
                        onDeviceSelected();

                        // Only mice expose Profiles and a Loaded event; these drive
                        // onProfileListChanged and onDeviceProfilesLoaded.
                        if (typeof(HIDMouse).IsInstanceOfType(_selectedDevice))
                            {
                            (_selectedDevice as HIDMouse).Profiles.CollectionChanged += onProfileListChanged;
                            (_selectedDevice as HIDMouse).Loaded += onDeviceProfilesLoaded;
                            }

                        // Both attachments are mirrored by the two removals in
                        // unsubscribeSelectedDevice; onDevicePropertyChanged filters the events by
                        // property name.
                        _selectedDevice.PropertyChanged += onDevicePropertyChanged;
                        (_selectedDevice as HIDDevice).PropertyChanged += onDevicePropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Detaches everything the SelectedDevice setter attached to the current device; a null or
        /// non-HID device had nothing attached, so nothing is done.
        /// </summary>
        private void unsubscribeSelectedDevice()
        {
            if (_selectedDevice is HIDDevice)
            {
                // The handler is attached twice in the SelectedDevice setter, through the Device
                // and the HIDDevice views of the event, so both removals are needed to keep the
                // counts balanced.
                _selectedDevice.PropertyChanged -= onDevicePropertyChanged;
                (_selectedDevice as HIDDevice).PropertyChanged -= onDevicePropertyChanged;

                // Only mice had the profile-list and Loaded handlers attached.
                if (typeof(HIDMouse).IsInstanceOfType(_selectedDevice))
                    {
                    (_selectedDevice as HIDMouse).Profiles.CollectionChanged -= onProfileListChanged;
                    (_selectedDevice as HIDMouse).Loaded -= onDeviceProfilesLoaded;
                    }
            }
        }

        /// <summary>
        /// Property that binds to the profile selected in the UI drop down
        /// </summary>
        public static readonly DependencyProperty SelectedProfileProperty = DependencyProperty.Register("SelectedProfile", typeof(Profile), typeof(DevicePage), new PropertyMetadata(OnSelectedProfilePropertyChanged));
        /// <summary>
        /// Used for the change check in the setter; the getter reads the dependency property
        /// instead, so the setter writes both together.
        /// </summary>
        private Profile _selectedProfile = null;
        private static void OnSelectedProfilePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as DevicePage).SelectedProfile = (Profile)e.NewValue;
        }
        /// <summary>
        /// The currently selected profile
        /// </summary>
        public Profile SelectedProfile
        {
            get
            {
                return (Profile)GetValue(SelectedProfileProperty);
            }
            set
            {
                if (_selectedProfile != value)
                {
                    var hidProfile = value as HIDProfile;
                    // For a profile of a mouse that has not finished loading, the whole assignment
                    // is dropped: nothing is stored and no event is raised. onDeviceProfilesLoaded
                    // and onProfileListChanged try again once profiles arrive.
                    if (hidProfile != null && hidProfile.Device != null)
                    {
                        var hidMouse = hidProfile.Device as HIDMouse;
                        if (hidMouse != null)
                            {
                            if (!hidMouse.IsLoaded)
                                return;
                            }

                        // IsChecked binds two-way by default, so toggling the Advanced check box
                        // writes back to this profile's Advanced property. Rebinding on each
                        // selection points the box at the newly chosen profile.
                        var binding = new Binding("Advanced");
                        binding.Source = hidProfile;
                        AdvancedCheckBox.SetBinding(CheckBox.IsCheckedProperty, binding);
                    }
                    else
                    {
                        // A null or non-HID profile, or one without a device, leaves the box
                        // unbound and unchecked rather than showing the previous profile's value.
                        BindingOperations.ClearBinding(AdvancedCheckBox, CheckBox.IsCheckedProperty);
                        AdvancedCheckBox.IsChecked = false;
                    }

                    SetValue(SelectedProfileProperty, value);
                    _selectedProfile = value;
                    OnPropertyChanged("SelectedProfile");
                }
            }
        }

        /// <summary>
        /// Property that binds to the visiblity of a toggle column
        /// </summary>
        public static readonly DependencyProperty ProfilesToggleVisibleProperty = DependencyProperty.Register("ProfilesToggleVisible", typeof(Boolean), typeof(DevicePage), new PropertyMetadata(true));
        /// <summary>
        /// To toggle the visiblity of the profile column in the UI
        /// view.  HIDSupportedProfiles=1 profile mean multiple profiles are 
        /// not supported so the column is hidden from the UI
        /// </summary>
        public bool ProfilesToggleVisible
        {
            get
            {
                return (bool)GetValue(ProfilesToggleVisibleProperty);
            }
            set
            {
                // Only a real change is written and announced, so repeated calls from
                // selectActiveProfile raise no extra PropertyChanged.
                if (value != ProfilesToggleVisible)
                {
                    SetValue(ProfilesToggleVisibleProperty, value);
                    OnPropertyChanged("ProfilesToggleVisible");
                }
            }
        }

        /// <summary>
        /// Starts true; the lock and unlock routed-event handlers are the only code here that
        /// changes it.
        /// </summary>
        private static readonly DependencyProperty IsInterfaceUnlockedProperty = DependencyProperty.Register("IsInterfaceUnlocked", typeof(bool), typeof(DevicePage), new PropertyMetadata(true));
        public bool IsInterfaceUnlocked
        {
            get
            {
                return (bool)GetValue(IsInterfaceUnlockedProperty);
            }
            set
            {
                if (value != IsInterfaceUnlocked)
                {
                    SetValue(IsInterfaceUnlockedProperty, value);
                    OnPropertyChanged("IsInterfaceUnlocked");
                }
            }
        }

        /// <summary>
        /// Starts true and is written only by setDeviceConfigurationVisibility, which derives it
        /// from the Visibility it is given.
        /// </summary>
        private static readonly DependencyProperty IsDeviceConfigurationVisibleProperty = DependencyProperty.Register("IsDeviceConfigurationVisible", typeof(bool), typeof(DevicePage), new PropertyMetadata(true));
        public bool IsDeviceConfigurationVisible
        {
            get
            {
                return (bool)GetValue(IsDeviceConfigurationVisibleProperty);
            }
            set
            {
                if (value != IsDeviceConfigurationVisible)
                {
                    SetValue(IsDeviceConfigurationVisibleProperty, value);
                    OnPropertyChanged("IsDeviceConfigurationVisible");
                }
            }
        }

        /// <summary>
        /// Implement INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invoke PropertyChanged event
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Event handler for device combo change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceSelected(object sender, SelectionChangedEventArgs e)
        {
            // Only records the choice for the next OnPageLoaded; the UI reacts through the
            // SelectedDevice setter and the lowercase onDeviceSelected, a separate method. A
            // non-HID or null selection stores null.
            var hidDevice = SelectedDevice as HIDDevice;
            DevicePageSingleton.Instance.CurrentSelection = hidDevice?.Id;
        }

        /// <summary>
        /// Event handler for changes in the collection of devices 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any event carrying new items is treated as an arrival, and only its first item is
            // considered; events without new items, such as removals or a reset, take the else
            // branch.
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                // Until the one-second startup delay ends, arrivals are ignored here, leaving the
                // restored or preferred selection in place.
                if(_shouldRespondToDeviceArrival)
                {
                    var newDevice = e.NewItems[0] as HIDDevice;
                    _lastDevice = newDevice;

                    // The new device is selected when the combo is enabled or nothing is selected
                    // yet; otherwise only _lastDevice changes, and it can still be chosen later
                    // when the current device goes away.
                    if (DeviceCombo.IsEnabled || SelectedDevice == null)
                    {
                        /* select the device when :
                         * 1. the device combo is enabled
                         * 2. we dont have a selected device
                         */

                        if(_shouldRespondToDeviceArrival)
                        {
                            SelectedDevice = newDevice;
                        }
                        else
                        {
                            selectPreferredDevice();
                        }
                    }
                }
            }
            else
            {
                // The pairing panel closes with the receiver it pairs to.
                if (e.OldItems != null && e.OldItems.Contains(PairingControl.Receiver))
                {
                    PairingControl.Visibility = Visibility.Collapsed;
                }

                // if our selected device is removed, take the last one added if it is still
                // listed, else try to choose a mouse; another device's removal keeps the selection
                DevicesController controller = (Application.Current as App).DevicesControllerInstance;

                // Reselection happens only when devices remain and the selected one is gone.
                // Example: a mouse is selected, a receiver arrived last, and then the mouse is
                // unplugged; the receiver is still listed, so it becomes selected. If the list is
                // empty, nothing is reselected.
                if (controller.Count > 0 && !controller.Contains(SelectedDevice))
                {
                    if (_lastDevice != null && controller.Contains(_lastDevice))
                    {
                        SelectedDevice = _lastDevice;
                    }
                    else
                    {
                        selectPreferredDevice();
                    }
                }
            }

            // Runs for every change, arrival or removal, so the views follow the new list even
            // when the selection stays the same.
            setPanelVisibility();
        }

        /// <summary>
        /// Select a preferred device.  This is done when our device
        /// list is changed and the device selected is removed.  It
        /// will prefer a mouse if available
        /// </summary>
        private void selectPreferredDevice()
        {
            // Called from OnPageLoaded's background task as well as from the UI thread, hence the
            // Dispatcher.Invoke around each assignment.
            DevicesController controller = (Application.Current as App).DevicesControllerInstance;

            // Takes the first mouse in the controller's order; only if there is none does it take
            // the first receiver. With neither, SelectedDevice is left unchanged.
            foreach (Device device in controller)
            {
                if (typeof(HIDMouse).IsInstanceOfType(device))
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        SelectedDevice = device;
                    }));

                    return;
                }
            }

            foreach (Device device in controller)
            {
                if (typeof(HIDReceiver).IsInstanceOfType(device))
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.SelectedDevice = device;
                    }));

                    return;
                }
            }
        }

        /// <summary>
        /// Event handler for profile toggle action click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnToggleProfileEnabled(object sender, RoutedEventArgs e)
                {
            // The toggle button sits inside a profile's ComboBoxItem, so the profile is found by
            // walking up from the button; any missing link in that chain ends the handler without
            // doing anything.
            var button = (sender as Button);
            if (button == null)
                return;

            var comboItem = button.FindParent<ComboBoxItem>();
            if (comboItem == null)
                return;

            var profile = comboItem.Content as HIDProfile;
            if (profile == null)
                return;

            var mouseDevice = _selectedDevice as HIDMouse;
            if (mouseDevice == null)
                return;

            //if the profile is the last enabled one, exit
            if (mouseDevice.Profiles.Where(p => p.Enabled == true).Count() == 1 && profile.Enabled == true)
                return;

            // The last enabled profile cannot be disabled: with only P2 enabled, clicking P2's
            // toggle returns above, while clicking P1's enables it. Whether the profile is
            // selected is read here on the UI thread, because reading ProfileCombo from the pool
            // thread would throw.
            var isSelected = profile == ProfileCombo.SelectedItem as HIDProfile;

            // enable or not the profile
            profile.Enabled = !profile.Enabled;
            // The Enabled flag flips locally at once; the directory write and any change of the
            // active profile follow on a pool thread. The token only keeps the task from starting
            // if the mouse's source is already cancelled.
            Task.Run(async () =>
                                    {
                await profile.OnboardProfileDirectoryEntry.Controller.Write();

                // For the selected profile, being newly enabled makes it active on the device
                // unless the mouse is in host mode; being newly disabled asks the mouse to refresh
                // which profile is active.
                if (isSelected)
                            {
                    if (profile.Enabled)
                                {
                        if(!mouseDevice.IsInHostMode)
                            await mouseDevice.SetActiveProfile(profile.Sector);
                                }
                    else
                                {
                        await mouseDevice.RefreshActiveProfile();
                                }
                            }

                recheckProfileCycleWarnings();

            }, mouseDevice.CancellationTokenSrc.Token);
        }

        /// <summary>
        /// Event handler for profile changes in the combo box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProfileSelected(object sender, SelectionChangedEventArgs e)
                {
            // The configurator always follows the combo, including when the selection is null.
            ProfileUI.ProfileModel = (ProfileCombo.SelectedItem as Profile);
            var mouseDevice = (SelectedDevice as HIDMouse);
            if (mouseDevice != null && ProfileUI.ProfileModel != null)
            {
                var sector = 0;

                // The sector is read on the dispatcher; a non-HID profile counts as 0, and 0 skips
                // the device update below.
                Dispatcher.Invoke(new Action(() =>
                    {
                    sector = (ProfileUI.ProfileModel as HIDProfile)?.Sector ?? 0;
                    }));

                // Outside host mode, the device is asked to switch only when the chosen sector
                // differs from the active one. Example: with active sector 2, picking sector 3
                // runs SetActiveProfile(3), while picking sector 2 again sends nothing.
                if (!mouseDevice.IsInHostMode && sector != 0)
                    {
                    var activeSector = 0;
                    if (mouseDevice.ActiveProfile != null)
                        activeSector = (mouseDevice.ActiveProfile as HIDProfile)?.Sector ?? 0;

                    if (activeSector != sector)
                        {
                        Task.Run(async () =>
                            {
                            await mouseDevice.SetActiveProfile(sector);
                            });
                        }
                    }
                }
            }

        /// <summary>
        /// Event handler listening to state changes in the mouse
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
                {
            // Whichever of these four properties changed, all four battery values are copied from
            // the selected mouse, not from the sender.
            if (e.PropertyName == "BatteryLevel" || e.PropertyName == "ChargeState" || e.PropertyName == "Percent" || e.PropertyName == "IsBatteryRemoved")
                    {
                var device = (SelectedDevice as HIDMouse);
                if (device != null)
                    {
                    BatteryStatusControl.BatteryLevel = device.BatteryLevel;
                    BatteryStatusControl.ChargeState = device.ChargeState;
                    BatteryStatusControl.Percent = device.Percent;
                    BatteryStatusControl.Percent = device.Percent;
                    BatteryStatusControl.IsBatteryRemoved = device.IsBatteryRemoved;

                    // if battery is removed percentage does not display
                    BatteryStatusPercentage.Visibility = BatteryStatusControl.IsBatteryRemoved ? Visibility.Collapsed : Visibility.Visible;
                            

                    Dispatcher.Invoke(() =>
                        {
                        // A battery level of 0 hides the battery icon and, as in
                        // setDeviceConfigurationVisibility, the whole status row.
                        if (device.BatteryLevel == 0)
                            {
                            BatteryStatusControl.Visibility = Visibility.Collapsed;
                            }
                        else
                            {
                            BatteryStatusControl.Visibility = Visibility.Visible;
                            }
                        DeviceStatusControl.Visibility = BatteryStatusControl.Visibility;
                        }
                                );
                    }
                }

            // Only the connection type is forwarded, marshalled onto the UI thread; this applies
            // to any HID device, not just mice.
            if (e.PropertyName == "ActiveConnectionType")
            {
                var device = (SelectedDevice as HIDDevice);
                if (device != null)
                    Dispatcher.Invoke(() => ConnectionStatusControl.ActiveConnectionType = device.ActiveConnectionType);
            }

            // A change of active profile on the device re-runs the selection, which picks the new
            // active profile once the mouse is loaded and its format is supported.
            if(e.PropertyName == "ActiveProfile")
                selectActiveProfile();

            // When the mouse disconnects, or the selection is no longer a mouse, the profile
            // selection is cleared, which also unbinds the Advanced check box.
            if(e.PropertyName == "IsConnected")
            {
                var device = (SelectedDevice as HIDMouse);
                if(device == null || device.IsConnected == false)
                {
                    SelectedProfile = null;
                }
            }
        }

        /// <summary>
        /// Event handler for a change in the profiles collection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onProfileListChanged(object sender, NotifyCollectionChangedEventArgs e)
                {
            // Fills in a profile only while none is selected, so list changes do not override an
            // existing choice.
            var mouseDevice = _selectedDevice as HIDMouse;

            if (mouseDevice == null)
                return;

            if (_selectedProfile != null)
                return;

            // Once the mouse is loaded, its active profile is preferred; otherwise the first
            // profile is tried. For a mouse still loading, the SelectedProfile setter ignores that
            // assignment, so a later list change or onDeviceProfilesLoaded makes the selection.
            if (mouseDevice.IsLoaded && mouseDevice.ActiveProfile != null)
            {
                SelectedProfile = mouseDevice.ActiveProfile;
                return;
                    }

            if (mouseDevice.Profiles.Count() > 0)
                    {
                SelectedProfile = mouseDevice.Profiles[0];
                    }
                }

        /// <summary>
        /// Select active profile, requires (1) selected device is a mouse and (2) the mouse profiles are loaded
        /// </summary>
        private void selectActiveProfile()
        {
            // Does nothing until the mouse is loaded and reports a supported format; it is called
            // again when the mouse loads and when its active profile changes.
            HIDMouse mouseDevice = SelectedDevice as HIDMouse;

            if(mouseDevice != null && mouseDevice.IsLoaded && mouseDevice.IsFormatSupported)
            {
                Dispatcher.Invoke(new Action(() => 
                    {
                    // The combo is re-pointed at the profile list each time, so it shows the
                    // current mouse's profiles.
                    ProfileCombo.ItemsSource = mouseDevice.Profiles;

                    if (mouseDevice.Profiles.Count() > 0)
                        {
                        // Falls back to the first profile when the device reports no active one.
                        SelectedProfile = mouseDevice.ActiveProfile ?? mouseDevice.Profiles[0];
                        }

                    // The enable toggles are hidden only when the mouse has exactly one profile: a
                    // count of 1 gives false, while 0 or 3 give true.
                    ProfilesToggleVisible = (mouseDevice.Profiles.Count() == 1 ? false : true);
                    }));
            }
        }

        /// <summary>
        /// Event handler for settings navigation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Settings_Link_Clicked(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).DisplaySettingsPage();
        }

        /// <summary>
        /// Event handler for reset button click 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // Reset affects only the profile shown in the configurator, unlike Save_Click, which
            // writes every dirty profile; a clean profile is left untouched.
            HIDProfile hProfile = ProfileUI.ProfileModel as HIDProfile;
            if (hProfile == null)
            {
                return;
            }

            var hDevice = hProfile.Device as HIDDevice;
            if (hDevice == null)
            {
                return;
            }

            if (hProfile.Dirty)
            {
                hProfile.Reset();
                recheckProfileCycleWarnings();
            }
        }

        /// <summary>
        /// Event handler for restore button click 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            // The confirmation page is hosted in a new MainWindow shown modally; its buttons close
            // that window through the page's Parent, which is the window because the page is its
            // Content.
            var confirmationDialog = new CustomConfirmationDialogPage();
            confirmationDialog.CancelButton.Click += (object s, RoutedEventArgs args) =>
                {
                    ((Window)confirmationDialog.Parent).Close();
                };
            confirmationDialog.RestoreButton.Click += (object s, RoutedEventArgs args) =>
                {
                    // The profile is read when Restore is pressed, not when the dialog opened; a
                    // null or non-HID profile leads to nothing being restored.
                    HIDProfile hProfile = ProfileUI.ProfileModel as HIDProfile;
                    if (hProfile == null)
                    {
                        return;
                    }

                    var hDevice = hProfile.Device as HIDDevice;
                    if (hDevice == null)
                    {
                        return;
                    }

                    // Unsaved edits are discarded first, then LoadOOBProfile is awaited before
                    // ResetBunnyHoppingTimeoutCache is called. The dialog closes right away,
                    // without waiting for this task.
                    Task.Run(async () =>
                    {
                        if (hProfile.Dirty)
                        {
                            hProfile.Reset();
                            recheckProfileCycleWarnings();
                        }

                        await hProfile.LoadOOBProfile();

                        hProfile.ResetBunnyHoppingTimeoutCache();
                    }, hDevice.CancellationTokenSrc.Token);

                    ((Window)confirmationDialog.Parent).Close();
                };

            // ShowDialog blocks until the window closes; for that time the page is dimmed to 20%
            // opacity, and it is restored afterwards.
            this.Opacity = 0.2;
            var win = new MainWindow
            {
                Content = confirmationDialog,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                ShowCloseButton = false
            };
            win.ShowDialog();
            this.Opacity = 1;
        }

        /// <summary>
        /// Event handler for save button click 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Saving works only for a mouse. Validation and writing are two separate passes, so if
            // ProfileUI reports a problem, shown in a warning box, no profile is written at all.
            HIDMouse mouseDevice = SelectedDevice as HIDMouse;
            if (mouseDevice == null)
            {
                return;
            }

            // determine if the local state is valid
            foreach (Profile profile in mouseDevice.Profiles)
            {
                var hidProfile = profile as HIDProfile;
                if (hidProfile != null)
                {
                    if (hidProfile.Dirty)
                    {
                        // LocalStateValid returns an empty string when the state is valid and
                        // otherwise the message to show; it checks ProfileUI's current state, and
                        // is called only when some profile is dirty.
                        string valid = ProfileUI.LocalStateValid();
                        if (valid != "")
                        {
                            MessageBox.Show(valid, Properties.Resources.Profile_Invalid, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }
                }
            }

            // save the profile data
            foreach (Profile profile in mouseDevice.Profiles)
            {
                var hidProfile = profile as HIDProfile;
                if (hidProfile != null)
                {
                    if (hidProfile.Dirty)
                    {
                        // Each dirty profile is written in its own task, and the handler does not
                        // wait, so writes for several profiles can run at the same time.
                        Task.Run(async () =>
                        {
                            await hidProfile.Write();
                        }, mouseDevice.CancellationTokenSrc.Token);
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for supported profile state change in the bottom right
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onProfileModifiedStateChanged(object sender, DevicesController.OnProfileModifiedStateChangedEventArgs e)
        {
            // Whenever the controller reports a change in which profiles are modified, the Save,
            // Reset and Restore buttons and the Save label are recomputed.
            refreshSaveResetButtons();
        }

        /// <summary>
        /// Event handler for the profiles selected device
        /// being loaded
        /// </summary>
        private void onDeviceProfilesLoaded(object sender, EventArgs e)
        {
            // When the mouse finishes loading, the loading view gives way to the configurator or
            // the unsupported-format message, and then the active profile is selected.
            setVisibiltyForDevice(_selectedDevice);
            selectActiveProfile();
        }

        //--------------------------------------------------------------------
        // Private methods
        //--------------------------------------------------------------------
        /// <summary>
        /// Triggered when a new device is selected.  The page adjusts to look for the new device
        /// </summary>
        private void onDeviceSelected()
        {
            // For a receiver, the pairing control is pointed at it with no paired device. The
            // panel itself opens here only once the one-second startup flag is set; before that,
            // OnPageLoaded's delayed task opens it.
            if (typeof(HIDReceiver).IsInstanceOfType(_selectedDevice)) {
                Dispatcher.Invoke(new Action(() =>
                    {
                    PairingControl.Receiver = _selectedDevice as HIDReceiver;
                    PairingControl.PairedDevice = null;
                    }));

                if(_shouldRespondToReceiverArrival)
                    {
                    Dispatcher.Invoke(new Action(() =>
                        {
                        WindowHelpers.CloseAllPopups();
                        setDeviceConfigurationVisibility(Visibility.Collapsed);
                        PairingControl.Visibility = Visibility.Visible;
                        }));
                    }
            }
            else if (typeof(HIDMouse).IsInstanceOfType(_selectedDevice))
            {
                HIDMouse mouseDevice = _selectedDevice as HIDMouse;
                // A mouse connected through a receiver passes that receiver to the pairing control
                // only if the receiver reports itself compatible.
                var receiver = mouseDevice.Parent as HIDReceiver;
                if(receiver != null)
                {
                    var compatibilityCheck = Task.Run(async () =>
                    {
                        if(!await receiver.IsCompatible(true))
                        {
                            receiver = null;
                        }
                    }, mouseDevice.CancellationTokenSrc.Token);

                    // Wait blocks the thread that set SelectedDevice until the check ends; a
                    // failure in the check, or a token that is already cancelled, is rethrown
                    // wrapped in an AggregateException.
                    compatibilityCheck.Wait();
                }

                Dispatcher.Invoke(new Action(() =>
                    {
                    // Clearing the profile first drops the previous mouse's profile and unbinds
                    // the Advanced check box before the new profiles are shown.
                    SelectedProfile = null;

                    PairingControl.Receiver = receiver;
                    PairingControl.PairedDevice = mouseDevice;
                    }));

                if (mouseDevice != null)
                {
                    // Shows the loading view or the unsupported message as needed before the combo
                    // is filled.
                    setVisibiltyForDevice(mouseDevice);

                    Dispatcher.Invoke(new Action(() =>
                    {
                        ProfileCombo.ItemsSource = mouseDevice.Profiles;

                        // An unloaded mouse gets its profile picked later, from
                        // onDeviceProfilesLoaded.
                        if (mouseDevice.IsLoaded)
                        {
                            selectActiveProfile();
                        }

                        // Battery and connection values are copied once here; after that,
                        // onDevicePropertyChanged keeps them current.
                        BatteryStatusControl.BatteryLevel = _selectedDevice.BatteryLevel;
                        BatteryStatusControl.ChargeState = _selectedDevice.ChargeState;
                        BatteryStatusControl.Percent = _selectedDevice.Percent;
                        BatteryStatusControl.IsBatteryRemoved = _selectedDevice.IsBatteryRemoved;

                        // if battery is removed percentage does not display
                        BatteryStatusPercentage.Visibility = BatteryStatusControl.IsBatteryRemoved ? Visibility.Collapsed : Visibility.Visible;

                        ConnectionStatusControl.ActiveConnectionType = (_selectedDevice as HIDDevice).ActiveConnectionType;
                    }));
                }
            }
        }

        /// <summary>
        /// Triggered when the pair button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Pair_Click(object sender, RoutedEventArgs e)
        {
            // Focus is cleared and popups are closed before the configuration view gives way to
            // the pairing panel.
            Keyboard.ClearFocus();
            WindowHelpers.CloseAllPopups();

            setDeviceConfigurationVisibility(Visibility.Collapsed);
            PairingControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the target of a clicked hyperlink
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_RequestNavigate (object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
                // The link's absolute URI is handed to Process.Start, and the event is marked
                // handled so that no enclosing frame navigates to it as well.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
        
        /// <summary>
        /// Forces a re-check of the profile cycle warnings on the first
        /// enabled profile of the selected mouse.
        /// </summary>
        private void recheckProfileCycleWarnings()
                {
            // There is nothing to do without a mouse or with an empty profile list.
            HIDMouse hidDevice = _selectedDevice as HIDMouse;
            if (hidDevice == null || hidDevice.Profiles.Count == 0)
                    {
                return;
                }

            // Only the first enabled profile is checked, across both its Assignments and
            // GShiftAssignments. First throws InvalidOperationException when no profile is
            // enabled; OnToggleProfileEnabled refuses to disable the last enabled one.
            HIDProfile firstEnabledProfile = hidDevice.Profiles.Where(p => p.Enabled == true).First() as HIDProfile;

            // Re-check profile cycling because this call will fix the warnings
            foreach (Controllers.Assignment assignment in firstEnabledProfile.Assignments)
            {
                assignment.CheckProfileCycleWarning();
            }

            foreach (Controllers.Assignment assignment in firstEnabledProfile.GShiftAssignments)
            {
                assignment.CheckProfileCycleWarning();
            }
        }
        
        /// <summary>
        /// Update the save and reset buttons based on count of dirty profiles
        /// </summary>
        private void refreshSaveResetButtons()
                {
            // Without a selected mouse, the buttons keep their current state.
            if (SelectedDevice == null)
            {
                return;
            }

            HIDMouse mouseDevice = SelectedDevice as HIDMouse;
            if (mouseDevice == null)
            {
                return;
            }

            int dirty_count = 0;
            foreach (Profile profile in mouseDevice.Profiles)
            {
                HIDProfile hidProfile = profile as HIDProfile;
                if (hidProfile != null)
                {
                    if (hidProfile.Dirty)
                    {
                        dirty_count++;
                    }
                }
            }

            // Update the restore button state
            Restore_Btn.Visibility = mouseDevice.HasOOBProfiles ? Visibility.Visible : Visibility.Collapsed;

            // Save and Reset share one rule: they are enabled exactly when at least one profile is
            // dirty.
            Save_Btn.IsEnabled = Reset_Btn.IsEnabled = (dirty_count > 0);

            var saveLabel = Save_Btn.FindVisualChild<TextBlock>();

            // With more than one dirty profile, the label comes from Save_n_profiles with {0}
            // replaced, so 3 dirty profiles put 3 in that text; with 0 or 1, the label is Save.
            // The binding has a string source and no path, so the text block shows the string
            // itself, upper-cased by the converter.
            var binding = new Binding
            {
                Source = (dirty_count > 1 ? Properties.Resources.Save_n_profiles.Replace("{0}", dirty_count.ToString()) : Properties.Resources.Save),
                Converter = new StringToUpperConverter(),
            };

            // If the Save button has no TextBlock in its visual tree yet, the label is not
            // updated, though the enabled state above still is.
            if (saveLabel == null)
            {
                return;
            }

            saveLabel.SetBinding(TextBlock.TextProperty, binding);
        }

        /// <summary>
        /// Changes visiblity (loading vs. paired) of the device based
        /// on loading states and programming games detection
        /// </summary>
        /// <param name="device"></param>
        private void setVisibiltyForDevice(Device device)
                {
            // Only mice are handled, and one of three states applies: not loaded shows the loading
            // view, loaded but unsupported shows the format error, and otherwise both are hidden.
            if (typeof(HIDMouse).IsInstanceOfType(device))
                    {
                Dispatcher.Invoke(async () =>
                {
                    var mouseDevice = device as HIDMouse;
                    if (mouseDevice.IsLoaded == false)
                            {
                        WindowHelpers.CloseAllPopups();
                        // Popups are closed before the loading view takes over, so none is left
                        // open above the hidden configurator.
                        showLoadingNotification();
                            }
                    else if (mouseDevice.IsFormatSupported == false)
                            {
                        WindowHelpers.CloseAllPopups();
                        showDeviceNotSupportedNotification();
                            }
                    else
                            {
                        ProfileLoadingErrorView.Visibility = Visibility.Collapsed;
                        DeviceLoadingView.Visibility = Visibility.Collapsed;

                        // A pairing still in progress is closed once the mouse has loaded,
                        // returning to the configuration view.
                        if (PairingControl.PairingStatus == Pairing.PAIRINGSTATE.PAIRING)
                        {
                            WindowHelpers.CloseAllPopups();
                            setDeviceConfigurationVisibility(Visibility.Visible);
                            PairingControl.Visibility = Visibility.Collapsed;
                        }

                        // The battery icon is hidden when the level is 0, the same rule that
                        // onDevicePropertyChanged applies.
                        if (_selectedDevice.BatteryLevel == 0)
                        {
                            BatteryStatusControl.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            BatteryStatusControl.Visibility = Visibility.Visible;
                        }
                    }
                });
                    }
        }
        
        /// <summary>
        /// Set one second after the page loads; until then, selecting a receiver does not open the
        /// pairing panel automatically.
        /// </summary>
        private bool _shouldRespondToReceiverArrival = false;
        /// <summary>
        /// When true, setPanelVisibility hides both the configuration view and the no-devices view.
        /// </summary>
        private bool _showGHUBWarning = false;
        /// <summary>
        /// False while the page loads and true one second later; while it is false,
        /// OnDeviceListChanged ignores arrivals.
        /// </summary>
        private bool _shouldRespondToDeviceArrival = false;
        /// <summary>
        /// Updates the panel visibility based on device list
        /// </summary>
        private void setPanelVisibility()
                {
            // The configuration view is shown when the combo holds at least one device, and the
            // no-devices view otherwise; a selected receiver replaces both with the pairing panel.
            bool isDeviceConfigVisible = DeviceCombo.Items.Count > 0;
            bool isNoDeviceVisible = !isDeviceConfigVisible;

            if (_showGHUBWarning == true)
            {
                isDeviceConfigVisible = false;
                isNoDeviceVisible = false;
            }
            else if (typeof(HIDReceiver).IsInstanceOfType(_selectedDevice))
            {
                // The pairing panel takes the place of the configuration view and its Pair link.
                setDeviceConfigurationVisibility(Visibility.Collapsed);

                // showPairingControl hides the no-devices, loading and error views itself, hence
                // the early return.
                showPairingControl();
                return;
            }

            setDeviceConfigurationVisibility(isDeviceConfigVisible ? Visibility.Visible : Visibility.Collapsed);
                    NoDevicesView.Visibility = isNoDeviceVisible ? Visibility.Visible : Visibility.Collapsed;
                }

        /// <summary>
        /// Show or hide the device configuration portion of the UI configurator
        /// </summary>
        /// <param name="visibility"></param>
        private void setDeviceConfigurationVisibility(Visibility visibility)
        {
            IsDeviceConfigurationVisible = visibility == Visibility.Visible;

            // The Pair link follows the configuration view; the pairing panel is shown and hidden
            // by the callers that open and close it.
            PairingLinkControl.Visibility = visibility;
            // Restore follows this visibility too, but refreshSaveResetButtons sets it from
            // HasOOBProfiles, so whichever of the two runs last decides.
            Restore_Btn.Visibility = visibility;

            // The status row appears only when a device is selected and its battery level is
            // non-zero; with no device, it is hidden.
            if(_selectedDevice != null)
            {
                if (_selectedDevice.BatteryLevel == 0)
                {
                    DeviceStatusControl.Visibility = Visibility.Collapsed;
                }
                else
                {
                    DeviceStatusControl.Visibility = Visibility.Visible;
                }
            }
            else
            {
                DeviceStatusControl.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Displays the pairing page
        /// </summary>
        private void showPairingControl()
        {
            // Does not touch the configuration view; callers such as setPanelVisibility collapse
            // it first.
            PairingControl.Visibility = Visibility.Visible;
            NoDevicesView.Visibility = Visibility.Collapsed;
            ProfileLoadingErrorView.Visibility = Visibility.Collapsed;
            DeviceLoadingView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Show notification that profiles are loading for a given device
        /// </summary>
        private void showLoadingNotification()
                {
            // Hides the pairing, no-devices and error views, so only the loading view remains in
            // that area.
            PairingControl.Visibility = Visibility.Collapsed;
                    NoDevicesView.Visibility = Visibility.Collapsed;
            ProfileLoadingErrorView.Visibility = Visibility.Collapsed;
            DeviceLoadingView.Visibility = Visibility.Visible;
            // Called last, so it also hides the configuration view and the Pair link.
            setDeviceConfigurationVisibility(Visibility.Collapsed);
        }

        // private UI method to show a not compatible version notification
        // profilemanagement disabled 
        private void showDeviceNotSupportedNotification()
        {
            // Same layout as showLoadingNotification, but with the error view that the constructor
            // prepares in place of the loading view.
            PairingControl.Visibility = Visibility.Collapsed;
            NoDevicesView.Visibility = Visibility.Collapsed;
            ProfileLoadingErrorView.Visibility = Visibility.Visible;
            DeviceLoadingView.Visibility = Visibility.Collapsed;
            setDeviceConfigurationVisibility(Visibility.Collapsed);
        }
    }
}
