/*
 * Pairs one mouse with a HID receiver, or unpairs it, and shows progress in a notification element
 * that holds two buttons. The Receiver and PairedDevice dependency properties drive the control: a
 * new Receiver gets the PairedDeviceAdded and PairedDeviceRemoved handlers, and a compatible mouse
 * that arrives during pairing becomes PairedDevice. The action button calls startPairing or
 * startUnpairing. These raise the main window's lock and unlock events around background tasks,
 * and they share _state, _hasInterfaceLock and _pairingReceiver with the UI thread. Every visual
 * change goes through the Dispatcher, so the set* helpers can be called from any thread.
 */
using logi.hidppio;
using OnboardMemoryManager.Helpers;
using OnboardMemoryManager.Models;
using OnboardMemoryManager.Properties;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace OnboardMemoryManager.Components
{
    /// <summary>
    /// Interaction logic for pairing.xaml
    /// </summary>
    public partial class Pairing : UserControl, IDisposable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// True between raising the lock event and the matching unlock event. startPairing refuses
        /// to start while it is set, and Dispose reads it to decide whether an unlock event is
        /// still owed.
        /// </summary>
        private bool _hasInterfaceLock;

        public enum PAIRINGSTATE { INACTIVE, PAIRING, UNPAIRING };
        /// <summary>
        /// Receiver of the running operation, and also the object the start methods lock on; it
        /// goes back to null when the operation ends or is cancelled.
        /// </summary>
        private HIDReceiver _pairingReceiver = null;
        private PAIRINGSTATE _state = PAIRINGSTATE.INACTIVE;

        private bool disposed = false;

        public Pairing()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(onPairingLoaded);
        }

        /// <summary>
        /// The finalizer passes false. Dispose(bool) then cancels but raises no unlock event, which
        /// only the UI thread may raise.
        /// </summary>
        ~Pairing()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the first call does any work. cancelPairing(true) resets the pairing fields without
        /// going through the Dispatcher, and an unlock is raised only when a lock is still held and
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            cancelPairing(true);

            if (_hasInterfaceLock && disposing)
            {
                this.RaiseEvent(new RoutedEventArgs(MainWindow.OnInterfaceShouldUnlockEvent));
            }

            this.disposed = true;
        }

        #region Pairing Receiver Events

        /// <summary>
        /// Moves both device handlers from the old receiver to the new one, so the control never
        /// listens to two receivers. The display is refreshed only when no operation runs, so
        /// progress or error messages are not overwritten.
        /// </summary>
        private void onReceiverChanged(HIDReceiver oldReceiver, HIDReceiver newReceiver)
        {
            if (oldReceiver != null)
            {
                oldReceiver.PairedDeviceAdded -= onPairedDeviceAdded;
                oldReceiver.PairedDeviceRemoved -= onPairedDeviceRemoved;
            }

            if (newReceiver != null)
            {
                newReceiver.PairedDeviceAdded += onPairedDeviceAdded;
                newReceiver.PairedDeviceRemoved += onPairedDeviceRemoved;
            }

            if (_state == PAIRINGSTATE.INACTIVE && !_hasInterfaceLock)
            {
                setDefaultState();
            }
        }

        /// <summary>
        /// Runs on whatever thread the receiver raises the event on. Devices are accepted only in
        /// the PAIRING state, and only HIDMouse instances that report themselves compatible; a
        /// compatibility check that throws counts as incompatible.
        /// </summary>
        private async void onPairedDeviceAdded(HIDReceiver receiver, HIDDevice newDevice)
        {
            if (_state != PAIRINGSTATE.PAIRING)
                return;

            var mouse = newDevice as HIDMouse;
            if (mouse == null)
                return;

            try
            {
                if (!await mouse.IsCompatible())
                    return;
            }
            catch (Exception)
            {
                return;
            }

            // PairedDevice is a dependency property, so it must be set on the UI thread. Its
            // setter then moves a PAIRING state back to INACTIVE and shows the default view.
            this.Dispatcher.Invoke(() =>
            {
                this.PairedDevice = newDevice;
            });
        }

        /// <summary>
        /// Clears PairedDevice only when the removed device is the one shown; removing any other
        /// device leaves the view as it is.
        /// </summary>
        private void onPairedDeviceRemoved(HIDReceiver receiver, HIDDevice removedDevice)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (this.PairedDevice == removedDevice)
                    this.PairedDevice = null;
            });
        }

        /// <summary>
        /// The first button in the notification is enabled only when a device is already set.
        /// </summary>
        private void onPairingLoaded(object sender, RoutedEventArgs e)
        {
            setDefaultState();
            setCancelEnable(this.PairedDevice != null);
        }

        #endregion

        #region Pairing Actions

        /// <summary>
        /// Without an argument the Receiver property is used. If that is null too, the method only
        /// writes a console message and returns.
        /// </summary>
        private void startPairing(HIDReceiver receiver = null)
        {
            if (receiver == null)
                receiver = (HIDReceiver)GetValue(ReceiverProperty);

            if (receiver == null)
            {
                Console.WriteLine("Cannot start pairing, no receiver set!");
                return;
            }

            _pairingReceiver = receiver;
            // The state check happens inside a lock on the receiver. The state only turns to
            // PAIRING inside the task, so the interface lock taken below also turns away a second
            // call while the task before it still runs.
            lock (_pairingReceiver)
            {
                if (_state == PAIRINGSTATE.PAIRING || _hasInterfaceLock)
                    return;

                _hasInterfaceLock = true;
                this.RaiseEvent(new RoutedEventArgs(MainWindow.OnInterfaceShouldLockEvent));

                bool raisedError = false;

                // The task is not awaited, so startPairing returns and releases the lock as soon
                // as the work is scheduled; the steps below continue on a pool thread.
                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        // Unpair existing
                        var existingMouse = _pairingReceiver.PairedDevices.Where(device => device.DeviceType == BaseDeviceType.MOUSE).FirstOrDefault();
                        // Only the first mouse in PairedDevices is unpaired. Other device types
                        // stay paired.
                        if (existingMouse != null)
                        {
                            var mouse = existingMouse as HIDMouse;
                            if (mouse != null)
                            {
                                // PrepareForDisconnect runs only when the existing device is an
                                // HIDMouse; the unpair itself runs for any mouse-type device.
                                await mouse.PrepareForDisconnect();
                            }
                            setActivityState(Properties.Resources.Unpair_Activity);
                            await _pairingReceiver.Unpair(existingMouse.Index);
                            setUnpairSuccessState();
                            // Blocks the pool thread for 1 s, which keeps the unpair success
                            // message visible before the pairing prompt replaces it.
                            Thread.Sleep(1000);
                        }

                        // Pair new
                        _state = PAIRINGSTATE.PAIRING;
                        // From this point onPairedDeviceAdded accepts devices. A compatible mouse
                        // that arrives before Pair returns becomes PairedDevice, and that setter
                        // turns _state back to INACTIVE.
                        setActivityState(Properties.Resources.Pair_Continuation_Prompt);
                        await _pairingReceiver.Pair();
                        setPairSuccessState();
                        // Keeps the pair success message on screen for 1.5 s before OnFinish and
                        // the default view.
                        Thread.Sleep(1500);
                    }
                    catch (Exception e)
                    {
                        raisedError = true;

                        // Exceptions whose message contains "timeout" show the timeout message, all
                        // others the failure message. raisedError keeps the message on screen by
                        // skipping onFinish and setDefaultState below.
                        if (e.Message.Contains("timeout"))
                            setErrorState(Properties.Resources.Pair_Timeout);
                        else
                            setErrorState(Properties.Resources.Pair_Failed);
                    }

                    // Routed events are raised on the UI thread. The unlock is raised after
                    // success and after failure alike, before the fields are reset.
                    this.Dispatcher.Invoke(() =>
                    {
                        this.RaiseEvent(new RoutedEventArgs(MainWindow.OnInterfaceShouldUnlockEvent));
                    });

                    _hasInterfaceLock = false;
                    _state = PAIRINGSTATE.INACTIVE;
                    _pairingReceiver = null;

                    // Example: when Pair succeeds, the success message stays up for 1.5 s, then
                    // OnFinish is raised and the default view returns. When Pair times out, the
                    // timeout message stays up with the retry button enabled.
                    if (!raisedError)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            onFinish();
                        });

                        setDefaultState();
                    }
                });
            }
        }

        /// <summary>
        /// Same receiver fallback as startPairing. The activity message is set before the state
        /// check.
        /// </summary>
        private void startUnpairing(HIDReceiver receiver = null)
        {
            if (receiver == null)
                receiver = (HIDReceiver)GetValue(ReceiverProperty);

            if (receiver == null)
            {
                Console.WriteLine("Cannot start unpairing, no receiver set!");
                return;
            }

            setActivityState(Properties.Resources.Unpair_Activity);

            _pairingReceiver = receiver;
            lock (_pairingReceiver)
            {
                // Unpairing starts only from the INACTIVE state.
                if (_state != PAIRINGSTATE.INACTIVE)
                    return;

                _state = PAIRINGSTATE.UNPAIRING;
                _hasInterfaceLock = true;
                this.RaiseEvent(new RoutedEventArgs(MainWindow.OnInterfaceShouldLockEvent));

                // The index, the mouse and the receiver are taken here on the UI thread: the task
                // can't read the dependency property, and _pairingReceiver is cleared below while
                // the task runs. The unpair then targets the device that was paired at the time of
                // the call, even if PairedDevice changes meanwhile.
                HidppDeviceIndex index = PairedDevice.Index;
                // PairedDevice is not null here, because onActionButtonClick, the only caller,
                // checks it first.
                var mouse = PairedDevice as HIDMouse;

                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        if (mouse != null)
                        {
                            await mouse.PrepareForDisconnect();
                        }

                        // Uses the captured receiver parameter rather than the field, which is set
                        // back to null below while this call may still be running.
                        await receiver.Unpair(index);
                    }
                    catch (Exception emessage)
                    {
                        // Here the message must equal "timeout" exactly. Any other exception shows
                        // the failure message; the interface was unlocked when the task started.
                        if (emessage.Message == "timeout")
                        {
                            setErrorState(Properties.Resources.Unpair_Timeout);

                            this.Dispatcher.Invoke(() =>
                            {
                                this.RaiseEvent(new RoutedEventArgs(MainWindow.OnInterfaceShouldUnlockEvent));
                            });

                            _hasInterfaceLock = false;
                            _state = PAIRINGSTATE.INACTIVE;
                            return;
                        }
                        else
                        {
                            setErrorState(Properties.Resources.Unpair_Failed);
                        }
                    }
                });

                this.Dispatcher.Invoke(() =>
                {
                    this.RaiseEvent(new RoutedEventArgs(MainWindow.OnInterfaceShouldUnlockEvent));
                });

                // These fields are reset right after the task is scheduled, so _state is INACTIVE
                // again while Unpair may still be running.
                _hasInterfaceLock = false;
                _state = PAIRINGSTATE.INACTIVE;
                _pairingReceiver = null;
            }
        }

        /// <summary>
        /// Acts only in the PAIRING state and changes only fields and the lock. appClosing skips
        /// the Dispatcher call, so Dispose can use this method from the finalizer thread.
        /// </summary>
        private void cancelPairing(bool appClosing = false)
        {
            if (_state != PAIRINGSTATE.PAIRING)
                return;

            _pairingReceiver = null;
            _state = PAIRINGSTATE.INACTIVE;

            if (!appClosing)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.RaiseEvent(new RoutedEventArgs(MainWindow.OnInterfaceShouldUnlockEvent));
                });
            }

            _hasInterfaceLock = false;
        }

        /// <summary>
        /// Raises the unlock event directly, so it must run on the UI thread, where the cancel
        /// click handler calls it.
        /// </summary>
        private void cancelUnpairing()
        {
            if (_state != PAIRINGSTATE.UNPAIRING)
                return;

            _pairingReceiver = null;
            _state = PAIRINGSTATE.INACTIVE;

            this.RaiseEvent(new RoutedEventArgs(MainWindow.OnInterfaceShouldUnlockEvent));
            _hasInterfaceLock = false;
        }
        #endregion

        #region Component Interface

        /// <summary>
        /// The change callback sends SetValue and binding updates through the Receiver setter, so
        /// the handlers move no matter how the property is set.
        /// </summary>
        public static DependencyProperty ReceiverProperty = DependencyProperty.Register("Receiver", typeof(HIDReceiver), typeof(Pairing), new PropertyMetadata(null, onReceiverPropertyChanged));
        // The receiver the handlers were last set on. The change callback reaches the setter once
        // the property already holds the new value, so the old one is read from here.
        private HIDReceiver _receiver;
        private static void onReceiverPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Pairing).Receiver = e.NewValue as HIDReceiver;
        }
        public HIDReceiver Receiver
        {
            get
            {
                return (HIDReceiver)GetValue(ReceiverProperty);
            }
            set
            {
                var oldValue = _receiver;

                // The setter calls SetValue, which raises the callback, which calls the setter
                // again with the same value; the _receiver comparison stops that loop. Null always
                // passes the test, but SetValue with an unchanged null raises no callback, so that
                // path ends as well.
                if (value != oldValue || value == null)
                {
                    _receiver = value;
                    SetValue(ReceiverProperty, value);
                    onReceiverChanged(oldValue, value);
                    OnPropertyChanged("Receiver");
                }
            }
        }

        public static DependencyProperty PairedDeviceProperty = DependencyProperty.Register("PairedDevice", typeof(HIDDevice), typeof(Pairing), new PropertyMetadata(null, onPairedDevicePropertyChanged));
        private static void onPairedDevicePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Pairing).PairedDevice = e.NewValue as HIDDevice;
        }
        public HIDDevice PairedDevice
        {
            get
            {
                return (HIDDevice)GetValue(PairedDeviceProperty);
            }
            set
            {
                HIDDevice oldValue = (HIDDevice)GetValue(PairedDeviceProperty);

                // Example: in the PAIRING state a new device ends pairing and shows the default
                // view; in the UNPAIRING state it shows unpair success; in the INACTIVE state it
                // shows the default view. In every case the first button is enabled only while a
                // device is set.
                if (value != oldValue)
                {
                    SetValue(PairedDeviceProperty, value);

                    if (_state == PAIRINGSTATE.PAIRING)
                    {
                        _state = PAIRINGSTATE.INACTIVE;
                        setDefaultState();
                    }
                    else if (_state == PAIRINGSTATE.UNPAIRING)
                    {
                        setUnpairSuccessState();
                    }
                    else
                    {
                        setDefaultState();
                    }

                    setCancelEnable(value != null);
                    OnPropertyChanged("PairedDevice");
                }
            }
        }

        /// <summary>
        /// Read-only view of _state for bindings and callers.
        /// </summary>
        public PAIRINGSTATE PairingStatus
        {
            get
            {
                return _state;
            }
        }

        #endregion

        #region UI Updates

        /// <summary>
        /// Dispatcher.Invoke returns the Task of the async lambda, and awaiting it makes the button
        /// label follow the title and text. With no PairedDevice but a mouse already paired on the
        /// receiver, the title reads Paired_Device and the button reads Unpair. A click then still
        /// starts pairing, because PairedDevice is null, and startPairing unpairs that mouse first.
        /// </summary>
        private async void setDefaultState()
        {
            resetIcon();

            bool isPaired = false;
            string titleText = Properties.Resources.Pair_Title;
            string statusText = Properties.Resources.Pair_Intro;
            await this.Dispatcher.Invoke(async () =>
            {
                var receiver = (HIDReceiver)GetValue(ReceiverProperty);
                if (PairedDevice != null)
                {
                    if (PairedDevice.IsConnected)
                    {
                        string name = await PairedDevice.GetDeviceName();
                        // The device name is fetched only for a connected device and is placed
                        // into the "{0}" slot of the unpair title.
                        titleText = Properties.Resources.Unpair_Title.Replace("{0}", name);
                        statusText = Properties.Resources.Unpair_Intro_Connected;
                        isPaired = true;
                    }
                    else
                    {
                        titleText = Properties.Resources.Paired_Device;
                        statusText = Properties.Resources.Unpair_Intro;
                        isPaired = true;
                    }
                }
                else if (receiver != null)
                {
                    var existingMouse = receiver.PairedDevices.Where(device => device.DeviceType == BaseDeviceType.MOUSE).FirstOrDefault();
                    if (existingMouse != null)
                    {
                        titleText = Properties.Resources.Paired_Device;
                        statusText = Properties.Resources.Unpair_Intro;
                        isPaired = true;
                    }
                }

                setStatusTitle(titleText);
                setStatusText(statusText);
            });
            setActionEnable(true);
            setActionText(isPaired ? Properties.Resources.Unpair_Device.ToUpper() : Properties.Resources.Begin_Pairing.ToUpper());
        }

        /// <summary>
        /// Shows the rotating spinner and disables the action button while a receiver call is
        /// running.
        /// </summary>
        private void setActivityState(string text)
        {
            this.resetIcon();
            setIconAnimation(Notification.ICON_ANIMATIONS.JAZZYROTATE);
            setStatusText(text);
            setActionEnable(false);
        }

        private void setErrorState(string text)
        {
            setStatusText(text);
            setIconAnimation(Notification.ICON_ANIMATIONS.NONE);
            setIcon(new Uri("pack://application:,,,/OnboardMemoryManager;component/Resources/error.png"));
            setActionEnable(true);
            // The retry label depends on _state when the error is shown. Example: if the unpair
            // step inside startPairing fails, _state is still INACTIVE, so the button reads
            // Unpair_Retry. If Pair fails, _state is PAIRING and the button reads Pair_Retry.
            setActionText(_state == PAIRINGSTATE.PAIRING ? Properties.Resources.Pair_Retry.ToUpper() : Properties.Resources.Unpair_Retry.ToUpper());
        }

        private void setPairSuccessState()
        {
            setStatusText(Properties.Resources.Pair_Succeeded);
            setIconAnimation(Notification.ICON_ANIMATIONS.NONE);
            setIcon(new Uri("pack://application:,,,/OnboardMemoryManager;component/Resources/success.png"));
            // The action button stays disabled after success, until setDefaultState enables it
            // again.
            setActionEnable(false);
        }

        private void setUnpairSuccessState()
        {
            setStatusText(Properties.Resources.Unpair_Succeeded);
            setIconAnimation(Notification.ICON_ANIMATIONS.NONE);
            setIcon(new Uri("pack://application:,,,/OnboardMemoryManager;component/Resources/success.png"));
            setActionEnable(false);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised with null event arguments, both when a pairing succeeds and when cancel is
        /// clicked with no operation running.
        /// </summary>
        public event EventHandler OnFinish;

        private void onFinish()
        {
            this.OnFinish?.Invoke(this, null);
        }

        private void onActionButtonClick(object sender, RoutedEventArgs e)
        {
            // setDefaultState labels the button Unpair while a mouse is paired.
            if (PairedDevice != null) startUnpairing(); else startPairing();
        }

        /// <summary>
        /// During an operation, cancel resets the state and the view. With no operation running, it
        /// closes the control through OnFinish.
        /// </summary>
        private void onCancelClick(object sender, RoutedEventArgs e)
        {
            if (_state == PAIRINGSTATE.PAIRING)
            {
                this.cancelPairing();
                this.setDefaultState();
            }
            else if (_state == PAIRINGSTATE.UNPAIRING)
            {
                this.cancelUnpairing();
                this.setDefaultState();
            }
            else
            {
                this.onFinish();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The spinner icon is restored with its animation stopped, ready for setActivityState or
        /// setDefaultState.
        /// </summary>
        private void resetIcon()
        {
            this.Dispatcher.Invoke(() =>
            {
                this.PairingNotification.Icon = new Uri("pack://application:,,,/OnboardMemoryManager;component/Resources/spinner.png");
                this.PairingNotification.IconAnimation = Notification.ICON_ANIMATIONS.NONE;
            });
        }

        private void setStatusTitle(string text)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.PairingNotification.Title = text;
            });
        }

        private void setStatusText(string text)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.PairingNotification.TextContent = text;
            });
        }
        /// <summary>
        /// Index 0 is the first Button that FindVisualChildren returns under ContentAfter, and
        /// index 1 is the action button, so ContentAfter must hold at least two buttons in that
        /// order.
        /// </summary>
        private void setCancelEnable(bool enabled)
        {
            this.Dispatcher.Invoke(() =>
            {
                var children = this.PairingNotification.ContentAfter.FindVisualChildren<Button>();
                children[0].IsEnabled = enabled;
            });
        }

        private void setActionEnable(bool enabled)
        {
            this.Dispatcher.Invoke(() =>
            {
                var children = this.PairingNotification.ContentAfter.FindVisualChildren<Button>();
                children[1].IsEnabled = enabled;
            });
        }

        private void setActionText(string text)
        {
            this.Dispatcher.Invoke(() =>
            {
                // The action button's content must be a TextBlock, or the cast yields null.
                var children = this.PairingNotification.ContentAfter.FindVisualChildren<Button>();
                (children[1].Content as TextBlock).Text = text;
            });
        }

        private void setIcon(Uri icon)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.PairingNotification.Icon = icon;
            });
        }

        private void setIconAnimation(Notification.ICON_ANIMATIONS animation)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.PairingNotification.IconAnimation = animation;
            });
        }

        /// <summary>
        /// Waits 1.25 s, raises OnFinish, then redraws the default view.
        /// </summary>
        private async Task delayedNavigation()
        {
            await Task.Delay(1250);
            onFinish();
            this.setDefaultState();
        }

        #endregion
    }
}
