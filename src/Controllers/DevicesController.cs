/*
 * Keeps an observable collection of devices for the UI, fed by the add and remove events of a
 * HidppDeviceProvider. Each added device is wrapped by type as a mouse, receiver or plain device,
 * kept in a private registry and linked to the receiver it is paired through. A compatible mouse
 * is shown in place of its receiver; when the mouse is disconnected or incompatible, a compatible
 * receiver is shown instead. Collection changes go through the dispatcher, while the registry is
 * guarded by locking the list itself. Nothing arrives until Start, which also hooks system resume
 * and unlock events to refresh every registered mouse.
 */
using OnboardMemoryManager.Models;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using logi.hidppio;
using logi.hidppio.errors;
using Microsoft.Win32;
using System.Collections.ObjectModel;

namespace OnboardMemoryManager.Controllers
{
    public sealed class DevicesController : ObservableCollection<Device>, IDisposable
    {
        /// <summary>
        /// Events are hooked in the constructor, but the provider only begins reporting devices
        /// once Start calls its Start.
        /// </summary>
        private readonly HidppDeviceProvider deviceProviderInstance = new HidppDeviceProvider();
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// Passed to every device wrapper and used to cancel pending dispatcher invokes; disposed,
        /// not cancelled, in Dispose.
        /// </summary>
        private readonly CancellationTokenSource _cancellation_token_source = new CancellationTokenSource();

        /// <summary>
        /// Holds every wrapped device, including ones not currently shown in the collection; all
        /// access locks on this list object.
        /// </summary>
        private List<HIDDevice> _registeredDevices = new List<HIDDevice>();
        /// <summary>
        /// Set only by Start, so repeated Start calls register the system event handlers once.
        /// </summary>
        private bool _started = false;
        /// <summary>
        /// Serialises removal handlers; it is always taken before the registry lock, never inside
        /// it.
        /// </summary>
        private Object _sequentialRemovalLock = new Object();

        /// <summary>
        /// Forwarded from every initialised mouse, carrying only its modified flag.
        /// </summary>
        public event EventHandler<OnProfileModifiedStateChangedEventArgs> OnProfileModifiedStateChanged;

        public DevicesController(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;

            this.deviceProviderInstance.DeviceAdded += this.OnDeviceAdded;
            this.deviceProviderInstance.DeviceRemoved += this.OnDeviceRemoved;
        }

        public void Start()
        {
            if (!this._started)
            {
                this.deviceProviderInstance.Start();
                SystemEvents.PowerModeChanged += this.onPowerChanged;
                SystemEvents.SessionSwitch += this.onSessionSwitch;
                this._started = true;
            }
        }

        /// <summary>
        /// SystemEvents are static, so without unsubscribing they would keep this instance
        /// referenced and keep calling it.
        /// </summary>
        public void Dispose()
        {
            this.deviceProviderInstance.DeviceAdded -= this.OnDeviceAdded;
            this.deviceProviderInstance.DeviceRemoved -= this.OnDeviceRemoved;
            SystemEvents.PowerModeChanged -= this.onPowerChanged;
            SystemEvents.SessionSwitch -= this.onSessionSwitch;

            this.deviceProviderInstance.Dispose();
            this._cancellation_token_source.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs synchronously on the dispatcher thread, so the caller blocks until the change is
        /// made; a device already in the collection is not added twice.
        /// </summary>
        public void Add(HIDDevice deviceInstance)
        {
            this.dispatcher.Invoke(() =>
            {
                if (!this.Contains(deviceInstance))
                {
                    base.Add(deviceInstance);
                }
            }, DispatcherPriority.Normal, this._cancellation_token_source.Token);
        }
        /// <summary>
        /// Removing a device that is not in the collection leaves it unchanged; the returned flag
        /// is ignored.
        /// </summary>
        public void Remove(HIDDevice deviceInstance)
        {
            this.dispatcher.Invoke(
                () =>
                {
                    _ = base.Remove(deviceInstance);
                }, DispatcherPriority.Normal, this._cancellation_token_source.Token);
        }

        private void onPowerChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Resume)
            {
                // After resume from sleep the mouse state may be stale, so every registered mouse
                // is refreshed in the background. The list is read under its lock, on a pool
                // thread: this event may arrive on the UI thread, which the device handlers wait
                // for while they hold the lock.
                _ = Task.Run(() =>
                {
                    lock (this._registeredDevices)
                    {
                        foreach (var device in this._registeredDevices)
                        {
                            if (device is HIDMouse hidMouse)
                            {
                                // Each refresh runs as its own task, so the lock is held only
                                // while they are started; their results and exceptions are not
                                // observed.
                                _ = Task.Run(async () =>
                                {
                                    await hidMouse.RefreshActiveState();
                                });
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Unlocking the session triggers the same background refresh of every registered mouse as
        /// resume does.
        /// </summary>
        private void onSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                _ = Task.Run(() =>
                {
                    lock (this._registeredDevices)
                    {
                        foreach (var device in this._registeredDevices)
                        {
                            if (device is HIDMouse hidMouse)
                            {
                                _ = Task.Run(async () =>
                                {
                                    await hidMouse.RefreshActiveState();
                                });
                            }
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Wraps the new device, registers it, links it with its receiver in whichever order they
        /// arrive, then runs the connection logic once for its current state.
        /// </summary>
        private void OnDeviceAdded(DeviceBase hidppDevice)
        {
            try
            {
                HIDDevice device = null;
                var deviceType = hidppDevice.DeviceType;
                switch (deviceType)
                {
                    case BaseDeviceType.MOUSE:
                        // The casts throw if the provider hands over a device that is not a
                        // HidppDevice; that lands in the general catch and is only logged.
                        device = new HIDMouse((HidppDevice) hidppDevice, this._cancellation_token_source);
                        break;
                    case BaseDeviceType.RECEIVER:
                        device = new HIDReceiver((HidppDevice) hidppDevice, this._cancellation_token_source);
                        break;
                    default:
                        device = new HIDDevice((HidppDevice) hidppDevice, this._cancellation_token_source);
                        break;
                }

                if (device == null)
                {
                    return;
                }

                lock (this._registeredDevices)
                {
                    this._registeredDevices.Add(device);

                    // A receiver can appear after its mice. This adopts every already-registered
                    // wireless device whose parent handle matches this receiver.
                    if (deviceType == BaseDeviceType.RECEIVER)
                    {
                        // The loop also visits the receiver itself; it is adopted only if its own
                        // parent handle has this receiver's id and it reports as wireless.
                        foreach (var registeredDevice in this._registeredDevices)
                        {
                            var mouseRecp = registeredDevice.HidppDeviceHandle.Parent;
                            if (mouseRecp != null)
                            {
                                if (device.Id.Equals(mouseRecp.Id) && registeredDevice.IsWireless)
                                {
                                    // Same device. But paired to a receiver.
                                    registeredDevice.Parent = device; // link the parent device
                                    var receiverDevice = device as HIDReceiver;
                                    receiverDevice.AddPairedDevice(registeredDevice); // set the mouse as a child
                                    // Rechecks compatibility after each adopted child, blocking on
                                    // the check while the registry lock is held.
                                    this.recheckReceiver(receiverDevice);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A non-receiver with a parent handle looks for a registered device whose
                        // Id matches that handle.
                        var mouseRecp = device.HidppDeviceHandle.Parent;
                        if (mouseRecp != null)
                        {
                            if (device.IsWireless)
                            {
                                foreach (var receiver in this._registeredDevices)
                                {
                                    if (receiver.Id.Equals(mouseRecp.Id))
                                    {
                                        // Devices attached to another device.
                                        device.Parent = receiver; // link the parent device

                                        // If the match is a receiver, the device becomes its
                                        // paired child; any other matched device is only hidden
                                        // from the collection and stays registered.
                                        if (receiver.HidppDeviceHandle.DeviceType == BaseDeviceType.RECEIVER)
                                        {
                                            var receiverDevice = receiver as HIDReceiver;
                                            receiverDevice.AddPairedDevice(device); // set the device as a child

                                            this.recheckReceiver(receiverDevice);
                                        }
                                        else
                                        {
                                            Remove(receiver);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Invoking the handler directly with the current state makes the first show or
                // hide decision run now instead of waiting for a change.
                device.ConnectionChanged += this.OnDeviceConnectionChanged;
                OnDeviceConnectionChanged(device, device.IsConnected);
            }
            catch (ResponseError err)
            {
                Console.WriteLine($"Exception caught in on device added, {err.Message}\nError code: {err.ErrorCode}\nRequest: {err.Request}\nResponse {err.Response}");
                this.dispatcher.Invoke(() =>
                {
                    _ = MessageBox.Show($"A connected device raised an exception during device added event: {err.Message}\nError code: {err.ErrorCode}\nRequest: {err.Request}\nResponse {err.Response}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                });
            }
            catch (Exception e)
            {
                Console.WriteLine($"Exception caught in on device added, {e}");
            }
        }

        /// <summary>
        /// Finds the first registered device with the same Id, unregisters and hides it, detaches
        /// it from its receiver, then cancels and disposes it; an unknown Id does nothing.
        /// </summary>
        private void OnDeviceRemoved(DeviceBase hidppDevice)
        {
            try
            {
                lock (this._sequentialRemovalLock)
                {
                    HIDDevice device = null;
                    lock (this._registeredDevices)
                    {
                        foreach (var i_device in this._registeredDevices)
                        {
                            if (i_device.Id.Equals(hidppDevice.Id))
                            {
                                device = i_device;
                                break;
                            }
                        }

                        if (device != null)
                        {
                            this._registeredDevices.Remove(device);
                            Remove(device);

                            device.ConnectionChanged -= this.OnDeviceConnectionChanged;

                            // The exact type check means only a parent whose runtime type is
                            // HIDReceiver is updated; a subclass would be skipped.
                            if (device.Parent != null && device.Parent.GetType() == typeof(HIDReceiver))
                            {
                                var receiver = device.Parent as HIDReceiver;
                                receiver.RemovePairedDevice(device);

                                // With a child gone, the receiver may become the device to show,
                                // so it is rechecked while still connected.
                                if (receiver.IsConnected)
                                {
                                    this.recheckReceiver(receiver);
                                }
                            }
                            // Cancels the token source the device exposes before disposing it.
                            device.CancellationTokenSrc.Cancel();
                            device.Dispose();
                        }
                    }
                }
            }
            catch (ResponseError err)
            {
                Console.WriteLine($"Exception caught in on device removed, {err.Message}\nError code: {err.ErrorCode}\nRequest: {err.Request}\nResponse {err.Response}");
                this.dispatcher.Invoke(() =>
                {
                    _ = MessageBox.Show($"A connected device raised an exception during device removal event: {err.Message}\nError code: {err.ErrorCode}\nRequest: {err.Request}\nResponse {err.Response}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                });
            }
            catch (Exception e)
            {
                Console.WriteLine($"Exception caught in on device removed, {e}");
            }
        }

        /// <summary>
        /// Decides what the collection shows for one device. A disconnected or incompatible mouse
        /// is hidden and its receiver is shown if compatible. A compatible mouse is shown, its
        /// receiver hidden, and the mouse is initialised. A receiver is shown and initialised only
        /// if compatible. Devices of other types are left as they are. Being async void, it returns
        /// to its caller at the first await, and failures are caught here.
        /// </summary>
        private async void OnDeviceConnectionChanged(HIDDevice sender, bool is_connected)
        {
            try
            {
                var deviceInstance = sender;
                var parentDevice = deviceInstance.Parent as HIDReceiver;
                bool showReceiver;

                if (!is_connected)
                {
                    // A device without a receiver parent is hidden with nothing shown in its
                    // place.
                    showReceiver = parentDevice != null;
                    if (showReceiver)
                    {
                        showReceiver = await parentDevice.IsCompatible(false);
                    }

                    if (showReceiver)
                    {
                        this.Add(parentDevice);
                    }
                    this.Remove(deviceInstance);
                }
                else
                {
                    // Exact type checks, so plain HIDDevice wrappers and any subclasses take
                    // neither branch.
                    if (sender.GetType() == typeof(HIDMouse))
                    {
                        var mouseDevice = deviceInstance as HIDMouse;

                        if (!await mouseDevice.IsCompatible())
                        {
                            showReceiver = parentDevice != null;
                            if (showReceiver)
                            {
                                showReceiver = await parentDevice.IsCompatible(false);
                            }

                            if (showReceiver)
                            {
                                this.Add(parentDevice);
                            }
                            this.Remove(deviceInstance);

                            return;
                        }

                        // The mouse is added before its receiver is removed, so for a moment both
                        // can be in the collection.
                        this.Add(deviceInstance);
                        if (parentDevice != null)
                        {
                            this.Remove(parentDevice);
                        }

                        // Initialisation completes before the profile event is forwarded, so no
                        // modified-state change is relayed until it finishes.
                        await mouseDevice.InitAsync();
                        mouseDevice.OnProfileModifiedStateChanged += (object o, HIDMouse.OnProfileModifiedStateChangedEventArgs a) =>
                        {
                            // Re-raises as this controller's own event with its own args type,
                            // copying the delegate first so a concurrent unsubscribe cannot cause
                            // a null invoke.
                            var handleMouseProfileModifStateChange = this.OnProfileModifiedStateChanged;
                            var args = new OnProfileModifiedStateChangedEventArgs
                            {
                                IsModified = a.IsModified
                            };
                            handleMouseProfileModifStateChange?.Invoke(this, args);
                        };
                    }
                    else if (sender.GetType() == typeof(HIDReceiver))
                    {
                        var receiverDevice = deviceInstance as HIDReceiver;
                        if (!await receiverDevice.IsCompatible(false))
                        {
                            this.Remove(deviceInstance);
                            return;
                        }

                        this.Add(receiverDevice);
                        await receiverDevice.InitAsync();
                    }
                }
            }
            catch (ResponseError err)
            {
                Console.WriteLine($"Exception caught in on device connection changed, {err.Message}\nError code: {err.ErrorCode}\nRequest: {err.Request}\nResponse {err.Response}");
                this.dispatcher.Invoke(() =>
                {
                    _ = MessageBox.Show($"A connected device raised an exception during device connection changed event: {err.Message}\nError code: {err.ErrorCode}\nRequest: {err.Request}\nResponse {err.Response}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                });
            }
            catch (Exception e)
            {
                Console.WriteLine($"Exception caught in on device connection changed, {e}");
            }
        }

        /// <summary>
        /// Blocks on the receiver's compatibility check using its own token, then shows or hides it
        /// by the result. Cancellation returns without changing the collection. Any other failure,
        /// including a faulted check, lands in the outer catch and is only logged. A null receiver
        /// is ignored.
        /// </summary>
        private void recheckReceiver(HIDReceiver receiver)
        {
            if (receiver != null)
            {
                try
                {
                    var t = receiver.IsCompatible(false);
                    try
                    {
                        t.Wait(receiver.CancellationTokenSrc.Token);
                    }
                    catch (TaskCanceledException)
                    {
                        return; // we return in cancel scenario.
                    }

                    if (t.Result)
                    {
                        this.Add(receiver);
                    }
                    else
                    {
                        this.Remove(receiver);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Exception caught, receiver probably unplugged. {e}");
                }
            }
        }
        public class OnProfileModifiedStateChangedEventArgs : EventArgs
        {
            public bool IsModified { get; set; }
        }
    }
}
