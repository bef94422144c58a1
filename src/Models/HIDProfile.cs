/*
 * Wraps one onboard profile as a bindable view model. It turns raw profile data into observable
 * DPI slots, report-rate choices, button assignments and analog-button settings, and writes edits
 * back into the same data. The constructor stores the directory entry and the profile data.
 * InitAsync then looks up the device's optional features, reads capability tables, snapshots the
 * data and runs populateFields on the UI dispatcher to rebuild every collection. Setters and
 * change handlers write straight into _profile_data and set Dirty, which raises
 * OnModifiedStateChanged. Write stores the data in the profile's sector and re-snapshots it;
 * Reset, Refresh and LoadOOBProfile replace the data and repopulate.
 */
using logi.hidppio;
using logi.hidppio.errors;
using logi.hidppio.onboard_profiles;
using OnboardMemoryManager.Controllers;
using OnboardMemoryManager.Helpers;
using OnboardMemoryManager.Messages;
using OnboardMemoryManager.Properties;
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using static logi.hidppio.Feature8100;

namespace OnboardMemoryManager.Models
{
    public partial class HIDProfile : Profile
    {
        /// <summary>
        /// Device handle taken from the HIDDevice in the constructor. Every feature lookup, and the
        /// product id compared against blacklist exemptions, comes from it. The constructor throws
        /// when it is null, so no later code checks it.
        /// </summary>
        private readonly HidppDevice _hidppDevice;
        /// <summary>
        /// The live, editable profile. Every setter and change handler writes into it, and Write
        /// sends it to the device. Reset, Refresh and LoadOOBProfile replace the whole object, and
        /// Dispose disposes it and sets it to null, after which any member that reads it throws.
        /// </summary>
        private OnboardProfile _profile_data;
        /// <summary>
        /// Snapshot taken at the end of InitAsync and after each successful Write, Refresh or
        /// LoadOOBProfile. Reset clones it back into _profile_data, which throws away every unsaved
        /// edit.
        /// </summary>
        private OnboardProfile _original_profile_data;
        private OnboardProfileDirectoryEntry _profile_directory_entry;
        /// <summary>
        /// DPI ranges for sensor index 0. populateFields also reads the legacy report-rate list
        /// from this object, so it must be set before populateFields runs.
        /// </summary>
        private DPIRanges _supported_dpi_range;
        /// <summary>
        /// Ranges for sensor index 1. They are only fetched when Feature2202 exists and stay null
        /// otherwise.
        /// </summary>
        private DPIRanges _supported_dpi_range_y;
        private SensorCapabilities _sensor_capabilities;
        /// <summary>
        /// Capability sets from Feature8061. HasExtendedWiredReportRate and
        /// HasExtendedWirelessReportRate test these two fields for null and validity.
        /// </summary>
        private ReportRates _supported_wired_report_rates;
        private ReportRates _supported_wireless_report_rates;
        /// <summary>
        /// Source of ReportRateWiredItems in populateFields. Which call fills it depends on the
        /// path InitAsync takes: the current wired set, the wireless supported set, the Feature8060
        /// supported set, or an empty ReportRates.
        /// </summary>
        private ReportRates _actual_report_rates;
        /// <summary>
        /// After populateFields this holds exactly five slots, with Order 1 to 5. Index i of this
        /// list maps to index i of the profile's DPI table, and a slot with value 0 stands for an
        /// empty table entry.
        /// </summary>
        public ObservableCollection<DPI> DPIs { get; set; } = new ObservableCollection<DPI>();
        /// <summary>
        /// Legacy report-rate choices built from _supported_dpi_range. The list is cleared and
        /// refilled on every populateFields.
        /// </summary>
        public ObservableCollection<HIDReportRateItem> ReportRateItems { get; set; } = new ObservableCollection<HIDReportRateItem>();
        /// <summary>
        /// Cleared by populateFields and rebuilt from _actual_report_rates. This replaces anything
        /// InitAsync added to it earlier.
        /// </summary>
        public ObservableCollection<HIDReportRateExtItem> ReportRateWiredItems { get; set; } = new ObservableCollection<HIDReportRateExtItem>();

        /// <summary>
        /// Cleared by populateFields and rebuilt from _supported_wireless_report_rates.
        /// </summary>
        public ObservableCollection<HIDReportRateExtItem> ReportRateWirelessItems { get; set; } = new ObservableCollection<HIDReportRateExtItem>();

        /// <summary>
        /// Button rows. The button-group rows come first, when present, in the order shift, profile
        /// DPI, stage DPI. Extended buttons follow, and each takes its current row position as its
        /// model Index.
        /// </summary>
        public ObservableCollection<Controllers.Assignment> Assignments { get; set; } = new ObservableCollection<Controllers.Assignment>();

        /// <summary>
        /// Shift-layer rows. Only the last extended component range creates them, for indexes 2 and
        /// 3, so there are at most two. Each model Index is its position in this list, which is the
        /// index passed to GetGShiftFunction and SetGShiftFunction.
        /// </summary>
        public ObservableCollection<Controllers.Assignment> GShiftAssignments { get; set; } = new ObservableCollection<Controllers.Assignment>();

        /// <summary>
        /// Null unless the device has Feature1B0C. Every analog-button path here checks it, or is
        /// reached only through the HITS code commands.
        /// </summary>
        private AnalogButtons _analog_buttons;
        private AnalogButtonSelection _analog_button_selection;
        /// <summary>
        /// Passed to every Dispatcher.Invoke in this class, and disposed first in Dispose.
        /// </summary>
        private readonly CancellationTokenSource _cancellation_token_source = new CancellationTokenSource();

        /// <summary>
        /// Feature handles are null when the device lacks the feature, and the Supports* properties
        /// below are plain null tests on them. populateFields, Write, Refresh and LoadOOBProfile
        /// call _f8100 directly, so those paths need a device that has it.
        /// </summary>
        private Feature2201 _f2201;
        private Feature2202 _f2202;
        private Feature8061 _f8061;
        private Feature80E0 _f80E0;
        private Feature1B0C _f1B0C;
        private Feature8100 _f8100;
        private Feature8060 _f8060;

        // Preferred legacy report rates, best first.
        private static readonly List<ReportRate> _default_in_order = new List<ReportRate>
        {
            ReportRate.REPORT_RATE_1000,
            ReportRate.REPORT_RATE_500,
            ReportRate.REPORT_RATE_250,
            ReportRate.REPORT_RATE_125
        };

        /// <summary>
        /// Raised on the UI dispatcher each time Dirty changes value. LoadOOBProfile also raises it
        /// directly with IsModified false.
        /// </summary>
        public event EventHandler<OnModifiedStateChangedEventArgs> OnModifiedStateChanged;
        /// <summary>
        /// Each assignment's AssignmentActionListChanged is forwarded through
        /// onAssignmentActionListChanged with the assignment as sender.
        /// </summary>
        public event EventHandler<Controllers.Assignment.AssignmentActionListChangedEventArgs> AssignmentActionListChanged;

        private bool _dirty = false;
        private ICommand _importHITSCodeCommand;
        private ICommand _shareHITSCodeCommand;
        public ICommand ImportHITSCodeCommand
        {
            get { return _importHITSCodeCommand; }
        }
        public ICommand ShareHITSCodeCommand
        {
            get { return _shareHITSCodeCommand; }
        }
        /// <summary>
        /// Serves as the default timeout in milliseconds, as BunnyHoppingTimeoutMin, and as the
        /// value the getter reports whenever the stored timeout falls outside the allowed range.
        /// </summary>
        public const uint s_bunny_hopping_timeout_default = 100;
        /// <summary>
        /// Remembers the timeout in milliseconds while bunny hopping is switched off, so switching
        /// it back on restores the same value. ResetBunnyHoppingTimeoutCache sets it back to the
        /// default.
        /// </summary>
        private uint _bunny_hopping_timeout_cache = s_bunny_hopping_timeout_default;

        /// <summary>
        /// Period written by every generic effect setter that sets a non-zero period.
        /// </summary>
        private const int GHUB_default = 5000;

        /// <summary>
        /// Public backing fields for SavedDefaultDPI and OOBDefaultLOD. The properties below have
        /// private setters, but these fields can still be assigned from outside.
        /// </summary>
        public DPI _savedDefaultDPI;
        public int _oobDefaultLOD;

        /// <summary>
        /// Only stores state and builds the commands; no device call happens here. Device and the
        /// directory fields are assigned before the type checks, so a failing check leaves a
        /// half-built object that is never returned. InitAsync must complete before populateFields,
        /// or any property that reads a feature handle, gives meaningful results.
        /// </summary>
        public HIDProfile(HIDDevice device, OnboardProfileDirectoryEntry profile_directory_entry, OnboardProfile profile_data)
        {
            Device = device;
            _profile_directory_entry = profile_directory_entry;
            _profile_data = profile_data;
            // GetProfileDisplayName treats ProfileID 0 as a profile without a visible name.
            ProfileID = profile_directory_entry.Index;
            // base, so the directory entry is not marked modified.
            base.Enabled = profile_directory_entry.Enabled;
            // Subscribing to its own PropertyChanged lets the base class's Active and Advanced
            // changes update DPI selection, the actuation broadcast handler and the X/Y
            // normalisation.
            PropertyChanged += onPropertyChanged;

            HIDDevice hid_device;
            hid_device = Device as HIDDevice;

            if (hid_device == null)
            {
                throw new NullReferenceException("Device must be of type HIDDevice to initialize a HIDProfile");
            }

            // Every feature handle is obtained from this device, so a null here would break
            // InitAsync. The constructor rejects it immediately instead.
            _hidppDevice = hid_device.HidppDeviceHandle;

            if (_hidppDevice == null)
            {
                throw new NullReferenceException("HidppDevice cannot be null");
            }
            _importHITSCodeCommand = new RelayCommand(ExecuteImportHITSCode);
            _shareHITSCodeCommand = new RelayCommand(ExecuteShareHITSCode);
        }

        /// <summary>
        /// Steps run in a fixed order. Features are looked up first because every Supports* and
        /// Has* property tests them. Then come DPI ranges, sensor capabilities, report rates and
        /// analog buttons. The snapshot comes last before populateFields, so Reset returns to the
        /// data as loaded, including any report-rate correction made below. Exceptions from device
        /// queries propagate to the caller.
        /// </summary>
        public async Task InitAsync()
        {
            // Initialize separate Fw features
            // Not all may be applicable depending on the device, so Null references should be checked throughout this class!
            _f2201 = _hidppDevice.GetFeature<Feature2201>();
            _f2202 = _hidppDevice.GetFeature<Feature2202>();
            _f8061 = _hidppDevice.GetFeature<Feature8061>();
            _f80E0 = _hidppDevice.GetFeature<Feature80E0>();
            _f1B0C = _hidppDevice.GetFeature<Feature1B0C>();
            _f8100 = _hidppDevice.GetFeature<Feature8100>();
            _f8060 = _hidppDevice.GetFeature<Feature8060>();


            // SupportsAdvancedDPIFeature is only a null test on _f2202, so this branch does not
            // depend on the capabilities fetched inside it.
            if (SupportsAdvancedDPIFeature)
            {
                // Both range queries start without being awaited, and each continuation stores its
                // result in a field. The capabilities query then runs at the same time, and
                // WhenAll waits for both continuations. A failed query surfaces when t.Result
                // rethrows inside its continuation, which faults the WhenAll.
                var _cap_task = _f2202.GetSensorDpiRanges(0).ContinueWith(t => _supported_dpi_range = t.Result);
                var _y_cap_task = _f2202.GetSensorDpiRanges(1).ContinueWith(t => _supported_dpi_range_y = t.Result);

                // These capabilities decide SupportsDPIY, SupportsLOD and SupportsAdvancedDPI.
                // Until this line completes, all three are false.
                _sensor_capabilities = await _f2202.GetSensorCapabilities( );
                await Task.WhenAll(_cap_task, _y_cap_task);
            }
            else
            {
                // Without Feature2202 only sensor index 0 is read, through Feature2201, so
                // SupportedDPIRangesY stays null.
                _supported_dpi_range = await _f2201.GetSensorDpiRanges(0);
            }

            if (SupportsExtendedReportRate)
            {
                // Fetched before the HasExtendedWiredReportRate test on the next line, because
                // that property returns false while this field is null.
                _supported_wired_report_rates = await _f8061.GetChangeReportRateSupportedWired();
                if (HasExtendedWiredReportRate)
                {
                    PopulateExtendedReportRates(_supported_wired_report_rates, ReportRateWiredItems);
                }
                
                if (HasExtendedWirelessReportRate)
                {
                    _supported_wireless_report_rates = await _f8061.GetChangeReportRateSupportedWireless();
                    PopulateExtendedReportRates(_supported_wireless_report_rates, ReportRateWirelessItems);
                }
            }
            else if (!SupportsAdvancedDPIFeature)
            {
                _supported_dpi_range = await _f2201.GetSensorDpiRanges(0);

            
            }

            if (SupportsExtendedReportRate)
            {
                if (HasExtendedWiredReportRate)
                {
                    _supported_wired_report_rates = await _f8061.GetChangeReportRateSupportedWired();
                    // _actual_report_rates becomes the current wired set, and populateFields
                    // builds ReportRateWiredItems from it.
                    _actual_report_rates = await _f8061.GetChangeReportRateWired();
                }

                // Fetched whenever Feature8061 exists. populateFields builds
                // ReportRateWirelessItems from this set.
                _supported_wireless_report_rates = await _f8061.GetChangeReportRateSupportedWireless();

                // G522 WORKAROUND:
                // G522 has x41 wireless only and does not have an actual report rate concept, but we need an actual value to use internally for sync indicators.
                // However, because it does not actually have a property, we cannot use it or the 'Preferred Report Rate' for the profile sync indicator.
                // wireless preferred is always x41, wired preferred is defunct.
                if (_profile_data.HasProperty(ProfileProperty.g522_workaround))
                {
                    uint g522_workaround_value = _profile_data.GetPropertyValue(ProfileProperty.g522_workaround);

                    // The stored property is a raw uint, so it is compared with the enum member's
                    // numeric value. Only that exact value switches the source of
                    // _actual_report_rates to the wireless supported set.
                    if (g522_workaround_value == (uint)ReportRateExtended.REPORT_RATE_USB_X4)
                    {
                        _actual_report_rates = await _f8061.GetChangeReportRateWirelessSupportedRates();
                    }
                }
            }
            else if (SupportsAnyReportRate) 
            {
                // Cleared first, so a profile whose stored rate is supported reports no mismatch.
                HasUnsupportedWirelessReportRate = false;

                // On this path one set from Feature8060 serves as both the actual and the wireless
                // set, so both extended lists later show the same choices.
                _actual_report_rates = await _f8060.GetReportRateSupportedData();
                _supported_wireless_report_rates = _actual_report_rates;

                var actualReportRate = _profile_data.GetReportRate();
                // A stored rate missing from the supported set is replaced by the first entry of
                // _default_in_order, REPORT_RATE_1000. That entry is not checked against the set.
                // For example, a profile storing REPORT_RATE_125 on a device that supports 500 and
                // 1000 is changed to 1000, the flag is raised and the message is sent. The change
                // happens before the snapshot, so it is not seen as an edit.
                if (!_actual_report_rates.hasReportRate(actualReportRate))
                {
                    Console.WriteLine($"change wireless report rate from {_profile_data.GetReportRate()} to {_default_in_order[0]}");
                    var newRate = _default_in_order[0];
                    _profile_data.SetReportRate(newRate);

                    HasUnsupportedWirelessReportRate = true;

                    // Dispatcher.Invoke runs the send on the UI thread and waits for it to finish
                    // before initialisation continues.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        Messenger.Instance.SendToAllSubscribers(new UnsupportedReportRateSelectedInfoMessage(this, newRate, true));
                    });
                }
            }
            else
            {
                // Used when neither Feature8061 nor a non-Bluetooth connection applies. The result
                // is an empty, non-null set rather than null, so populateFields still calls
                // PopulateExtendedReportRates with it.
                _actual_report_rates = new ReportRates();
            }

            if (SupportsAnalogButtons)
            {
                // This capabilities call returns its value directly and is not awaited, unlike the
                // other queries above.
                var capabilities = _f1B0C.GetAnalogCapabilities();

                // Buttons are created from the bitfield in the capabilities, and each new button
                // is already wired to OnAnalogButtonPropertyChanged.
                ObservableCollection<AnalogButton> analog_buttons = CreateAnalogButtonsCollection(capabilities);
                // A second collection is built by calling Clone on each button. The clones get no
                // property handler, so edits to them do not reach the profile through
                // OnAnalogButtonPropertyChanged.
                ObservableCollection<AnalogButton> configurable_buttons = new ObservableCollection<AnalogButton>(analog_buttons.Select(x => x.Clone()));

                _analog_buttons = new AnalogButtons(capabilities, analog_buttons, configurable_buttons);
                _analog_button_selection = new AnalogButtonSelection(_analog_buttons);
                // UI Initialization necessary prior to all of the button properties being set by Native Profile
                _analog_buttons.Initialize();

                // Only the active profile listens for live actuation levels. onPropertyChanged
                // moves the subscription whenever Active changes.
                if (Active)
                {
                    _f1B0C.ActuationLevelsBroadcast += OnActuationLevelsBroadcast;
                }
            }

            // The snapshot is taken after every correction above and before populateFields, so
            // Reset and Refresh compare against, and restore, this state.
            _original_profile_data = _profile_data.Clone();

            // populateFields clears and refills collections bound to the UI, so it runs on the
            // dispatcher. Invoke waits for it, so InitAsync completes only after the collections
            // are filled.
            Application.Current.Dispatcher.Invoke(() =>
            {
                populateFields();
            },
            DispatcherPriority.Render, _cancellation_token_source.Token);
        }


        /// <summary>
        /// Reacts only to Active and Advanced; any other property name passes through untouched.
        /// </summary>
        protected void onPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Active")
            {
                if (SavedDefaultDPI != null)
                {
                    // When active, the slot whose Order equals the saved default's Order is marked
                    // selected. When inactive, index -1 matches no slot, because slots use Orders
                    // 1 to 5. A placeholder default has Order -1, so it selects nothing even while
                    // active.
                    int index = Active ? SavedDefaultDPI.Order : -1;
                    for (int i = 0; i < DPIs.Count; i++)
                    {
                        DPIs[i].Selected = DPIs[i].Order == index;
                    }
                }

                // Removing before adding keeps at most one subscription however often Active
                // toggles; removing a handler that is not attached does nothing.
                if (_f1B0C != null && _analog_buttons != null)
                {
                    _f1B0C.ActuationLevelsBroadcast -= OnActuationLevelsBroadcast;

                    if (Active)
                    {
                        _f1B0C.ActuationLevelsBroadcast += OnActuationLevelsBroadcast;
                    }
                }
            }
            else if (e.PropertyName == "Advanced")
            {
                // Leaving advanced mode puts every slot back to linked, with Y equal to X and LOD
                // equal to OOBDefaultLOD. Dirty is set only if a slot actually differed. For
                // example, a slot with X 800 and Y 1600 gets Y 800 and marks the profile dirty,
                // while already-normal slots change nothing.
                if (SupportsAdvancedDPI && !Advanced)
                {
                    // Normalize X/Y values, since they will have been modified by Advanced DPI
                    foreach (DPI dpi in DPIs)
                    {
                        if (dpi.IsLinked != true || dpi.YValue != dpi.Value || (SupportsLOD && dpi.LODValue != OOBDefaultLOD))
                            Dirty = true;
                        if (dpi.IsLinked != true)
                            dpi.IsLinked = true;
                        if (dpi.YValue != dpi.Value)
                            dpi.YValue = dpi.Value;
                        if (SupportsLOD && dpi.LODValue != OOBDefaultLOD)
                            dpi.LODValue = OOBDefaultLOD;
                    }
                }
            }
        }

        /// <summary>
        /// True as soon as one enabled slot is unlinked, has Y different from X, or, when LOD is
        /// supported, has a LOD other than OOBDefaultLOD. Disabled slots never count, although the
        /// normalisation in onPropertyChanged rewrites them too.
        /// </summary>
        public bool IsAdvancedDPIActive
        {
            get
            {
                if (!SupportsAdvancedDPI)
                    return false;

                foreach (DPI dpi in DPIs)
                {
                    if (dpi.Enabled)
                    {
                        if (!dpi.IsLinked ||
                            dpi.YValue != dpi.Value ||
                            (SupportsLOD && dpi.LODValue != OOBDefaultLOD))
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The argument is a slot Order, not a DPI value. A slot is marked only when its Order
        /// matches and its shown value equals its saved one. For example, with argument 2 and slot
        /// 2 edited from 800 to 1200 without saving, no slot is marked. Calls on an inactive
        /// profile are ignored.
        /// </summary>
        public void OnActiveDPIChange(int dpi)
        {
            if (Active)
            {
                for (int i = 0; i < DPIs.Count; i++)
                {
                    if (DPIs[i].Value == DPIs[i].SavedValue)
                        DPIs[i].Selected = DPIs[i].Order == dpi;
                    else
                        DPIs[i].Selected = false;
                }
            }
        }

        /// <summary>
        /// Matches by DPI value instead of Order, so two slots holding the same value are both
        /// marked, and an unknown value clears every mark. Calls on an inactive profile are
        /// ignored.
        /// </summary>
        public void SetKnownDPI(int dpi)
        {
            if (Active)
            {
                for (int i = 0; i < DPIs.Count; i++)
                {
                    DPIs[i].Selected = DPIs[i].Value == dpi;
                }
            }
        }        

        /// <summary>
        /// Needs Feature2202, the capabilities loaded by InitAsync, and support for a Y axis or
        /// LOD. Before InitAsync has run, the capabilities are null and this reports false.
        /// </summary>
        public bool SupportsAdvancedDPI
        {
            get { return SupportsAdvancedDPIFeature && _sensor_capabilities != null && (_sensor_capabilities.supports_dpi_y || _sensor_capabilities.supports_lod); }
        }

        public bool SupportsAdvancedDPIFeature
        {
            get { return _f2202 != null; }
        }

        public bool SupportsDPIY
        {
            get { return SupportsAdvancedDPIFeature && _sensor_capabilities != null && _sensor_capabilities.supports_dpi_y; }
        }

        public bool SupportsLOD
        {
            get { return SupportsAdvancedDPIFeature && _sensor_capabilities != null && _sensor_capabilities.supports_lod; }
        }

        public SensorCapabilities SensorCapabilities
        {
            get { return _sensor_capabilities; }
        }

        public DPIRanges SupportedDPIRanges => _supported_dpi_range;

        public DPIRanges SupportedDPIRangesY => _supported_dpi_range_y;

        public bool SupportsExtendedReportRate
        {
            get { return _f8061 != null; }
        }

        /// <summary>
        /// False for a Bluetooth connection or a device that is not an HIDDevice. In that case
        /// ReportRate reads as REPORT_RATE_125 and ignores writes.
        /// </summary>
        public bool SupportsAnyReportRate
        {
            get
            {
                HIDDevice hidDevice = Device as HIDDevice;
                // Evaluated on every call, so a change of connection type changes the result
                // without a new InitAsync.
                return hidDevice != null && hidDevice.ActiveConnectionType != HIDDevice.ConnectionType.BLUETOOTH;
            }
        }

        public bool SupportsBunnyHopping
        {
            get => _f80E0 != null;
        }

        public bool SupportsAnalogButtons
        {
            get { return _f1B0C != null; }
        }

        /// <summary>
        /// False until InitAsync has fetched the wired set; what makes a set valid is decided by
        /// ReportRates.isValid.
        /// </summary>
        public bool HasExtendedWiredReportRate
        {
            get { return SupportsExtendedReportRate && _supported_wired_report_rates != null && _supported_wired_report_rates.isValid(); }
        }

        public bool HasExtendedWirelessReportRate
        {
            get { return SupportsExtendedReportRate && _supported_wireless_report_rates != null && _supported_wireless_report_rates.isValid(); }
        }

        /// <summary>
        /// Only the Feature8060 path in InitAsync sets this, to true when the stored legacy rate
        /// had to be replaced.
        /// </summary>
        public bool HasUnsupportedWirelessReportRate
        {
            get; protected set;
        }

        /// <summary>
        /// Disposal order matters. The token source goes first, then the collections, and handlers
        /// are detached before the assignment lists are cleared. The profile data is disposed last
        /// and set to null, so every member that reads _profile_data throws afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cancellation_token_source.Dispose();

                ReportRateItems.Clear();
                ReportRateWiredItems.Clear();
                ReportRateWirelessItems.Clear();

                // Handlers are removed before clearing, so assignments and the actuation broadcast
                // do not keep this profile alive through their events.
                foreach (Controllers.Assignment item in Assignments.Concat(GShiftAssignments))
                {
                    item.AssignmentActionListChanged -= onAssignmentActionListChanged;
                    item.PropertyChanged -= OnAssignmentChanged;
                }
                if (_f1B0C != null)
                    _f1B0C.ActuationLevelsBroadcast -= OnActuationLevelsBroadcast;

                Assignments.Clear();
                GShiftAssignments.Clear();
                _profile_data.Dispose();
                _profile_data = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Rebuilds everything shown from _profile_data. In order, it builds the five DPI slots
        /// from one of two table layouts and writes them back, records saved baselines, rebuilds
        /// the three report-rate lists and the assignments, reloads analog values and bunny
        /// hopping, raises notifications, and clears Dirty. Every caller runs it through the UI
        /// dispatcher.
        /// </summary>
        async void populateFields()
        {
            if (Device == null)
            {
                return;
            }

            int default_dpi_slot = 0;
            uint default_dpi_value = 0;
            // The rebuilt slots keep the mark of the level in use.
            int selected_order = DPIs.FirstOrDefault(d => d.Selected)?.Order ?? -1;

            // With Feature2202 the profile's DPI data can use several table layouts; otherwise the
            // simpler per-slot structure in the else branch is read.
            if (_f2202 != null)
            {
                OnboardProfileDpiData dpi_data = _profile_data.GetDpiData();

                this.DPIs.Clear();
                default_dpi_slot = dpi_data.default_dpi_index;
                default_dpi_value = _profile_data.GetDpiDefaultResolution();

                uint list_type = dpi_data.dpi_list_type;

                // The code names only three layouts. Type 0 reads an explicit list, types 3 and 4
                // compute evenly spaced steps, and any other type adds list offsets to a minimum.
                bool is_list = list_type == 0;
                bool is_single_step = list_type == 3 || list_type == 4;

                // Step-computed tables are forced to linked in the profile data itself, not only
                // in the shown slots.
                if (is_single_step)
                {
                    dpi_data.is_linked = true;
                }

                uint last_value = 0;
                for (int i = 0; i < 5; i++)
                {
                    // Worked values: type 0 takes dpi_list[i] as is. A stepped table with minimum
                    // 400 and step 400 gives 400, 800, 1200, 1600 and 2000. An offset table with
                    // minimum 100 and list {300, 700} gives 400, 800, 400, 800, 400, because i
                    // wraps modulo the list length.
                    uint dpi_value = is_list ? dpi_data.dpi_list[i] : 
                        is_single_step ? (uint)(dpi_data.resolution_min + (dpi_data.resolution_step * i)) :
                        (uint)(dpi_data.resolution_min + dpi_data.dpi_list[i % dpi_data.dpi_list.Count]);
                    
                    // Stepped values are written back into resolution, and into resolution_y when
                    // the sensor supports Y, so the table holds explicit per-slot values. This
                    // path needs _f2202, and InitAsync fetches _sensor_capabilities on that same
                    // condition before this runs.
                    if(is_single_step)
                    {
                        if(_sensor_capabilities.supports_dpi_y)
                        {
                            dpi_data.resolution[i] = dpi_value;
                            dpi_data.resolution_y[i] = dpi_value;
                            
                        } 
                        else
                        {
                            dpi_data.resolution[i] = dpi_value;
                        }
                    }

                    // Both branches add a slot for each of the five indexes, so DPIs always ends
                    // with five entries. A zero value becomes a slot with value 0.
                    if (dpi_value > 0)
                    {
                        last_value = dpi_value;

                        // Order is the table index plus one, while IsDefault compares the
                        // zero-based index with default_dpi_slot.
                        DPI dpi = new DPI(this, i + 1, (int)dpi_value);
                        dpi.IsDefault = i == default_dpi_slot;
                        dpi.IsLinked = dpi_data.is_linked;
                        if (dpi.IsDefault)
                        {
                            SavedDefaultDPI = dpi;
                        }

                        // The slot whose Order equals default_dpi_slot takes X and Y from
                        // resolution and resolution_y instead of the layout-derived value, but
                        // only when neither value is 0 nor 0xFFFF.
                        if (dpi.Order == default_dpi_slot)
                        {
                            uint resolution_value = dpi_data.resolution[i % dpi_data.resolution.Count];
                            uint resolution_value_y = dpi_data.resolution_y[i % dpi_data.resolution_y.Count];
                            if (resolution_value != 0 && resolution_value != 0xFFFF && 
                                resolution_value_y != 0 && resolution_value_y != 0xFFFF)
                            {
                                dpi.Value = (int)resolution_value;
                                dpi.YValue = (int)resolution_value_y;
                                dpi.SavedValue = dpi.Value;
                                default_dpi_value = resolution_value;
                                // SavedDefaultDPI is reassigned only when this value equals the
                                // profile's stored default resolution; otherwise the earlier
                                // IsDefault assignment stands.
                                if (dpi.SavedValue == _profile_data.GetDpiDefaultResolution())
                                {
                                    SavedDefaultDPI = dpi;
                                }
                            }

                            // A LOD byte other than 0xFF is applied to the slot and also becomes
                            // OOBDefaultLOD. OOBDefaultLOD is the baseline that
                            // IsAdvancedDPIActive and the normalisation in onPropertyChanged
                            // compare against.
                            if (SupportsLOD) 
                            {
                                byte lod_value = dpi_data.lod[i];
                                if (lod_value != 0xFF)
                                {
                                    dpi.LODValue = lod_value;
                                    this.OOBDefaultLOD = lod_value;
                                }
                            }
                        }

                        DPIs.Add(dpi);
                    }
                    else
                    {
                        uint default_y = dpi_data.default_dpi_index < dpi_data.resolution_y.Count ? dpi_data.resolution_y[dpi_data.default_dpi_index] : 0;
                        DPI dpi = new DPI(this, i + 1, 0);
                        dpi.IsDefault = i == default_dpi_slot;
                        dpi.IsLinked = dpi_data.is_linked;
                        if (dpi.Order == default_dpi_slot)
                        {
                            uint resolution_value = dpi_data.resolution[i % dpi_data.resolution.Count];
                            uint resolution_value_y = dpi_data.resolution_y[i % dpi_data.resolution.Count];
                            if (resolution_value != 0 && resolution_value != 0xFFFF && 
                                resolution_value_y != 0 && resolution_value_y != 0xFFFF)
                            {
                                dpi.Value = (int)resolution_value;
                                dpi.YValue = (int)resolution_value_y;
                                dpi.SavedValue = dpi.Value;
                                default_dpi_value = resolution_value;
                                if (dpi.SavedValue == _profile_data.GetDpiDefaultResolution())
                                {
                                    SavedDefaultDPI = dpi;
                                }
                            }

                            if (SupportsLOD)
                            {
                                byte lod_value = dpi_data.lod[i];
                                if (lod_value != 0xFF)
                                {
                                    dpi.LODValue = lod_value;
                                    this.OOBDefaultLOD = lod_value;
                                }
                            }
                        }
                        DPIs.Add(dpi);
                    }
                }

                // UpdateDpiAdvancedTable writes Y and LOD for every slot, so the other slots read
                // theirs back too.
                foreach (DPI dpi in DPIs.Where(d => d.Order != default_dpi_slot))
                {
                    uint resolution_value_y = dpi_data.resolution_y[dpi.Order % dpi_data.resolution_y.Count];
                    // Only enabled slots take a stored Y value, and only when it is neither 0 nor
                    // 0xFFFF; other slots keep the Y they were created with.
                    if (dpi.Enabled && resolution_value_y != 0 && resolution_value_y != 0xFFFF)
                    {
                        dpi.YValue = (int)resolution_value_y;
                    }
                    if (SupportsLOD && dpi_data.lod[dpi.Order] != 0xFF)
                    {
                        dpi.LODValue = dpi_data.lod[dpi.Order];
                    }
                }

                // The table is rewritten from the finished slots, so the profile data matches what
                // is shown. For example, disabled slots become 0. The advanced variant runs only
                // with Y support here, while OnDPIChange uses it whenever Feature2202 exists.
                if (SupportsDPIY)
                {
                    UpdateDpiAdvancedTable();
                }
                else
                {
                    UpdateDpiTable();
                }
            }
            else
            {
                // Feature2202 is absent on this path, so the flag passed to GetDPIForSlot is
                // always true.
                OnboardProfileDpiSlot dpi_slot = _profile_data.GetDpiInfo();
                
                DPIs.Clear();
                default_dpi_slot = dpi_slot.default_dpi_slot;
                default_dpi_value = _profile_data.GetDpiDefaultResolution();

                int count = 5;
                for (int i = 0; i < count; i++)
                {


                    uint dpi_value = dpi_slot.GetDPIForSlot(i, !SupportsAdvancedDPIFeature);
                    if (dpi_value > 0)
                    {
                        DPI dpi = new DPI(this, i + 1, (int)dpi_value);
                        dpi.IsDefault = i == default_dpi_slot;
                        // The default slot becomes SavedDefaultDPI even when its value is 0.
                        if (dpi.IsDefault)
                        {
                            SavedDefaultDPI = dpi;
                        }
                        DPIs.Add(dpi);
                    }
                    else
                    {
                        DPI dpi = new DPI(this, i + 1, 0);
                        dpi.IsDefault = i == default_dpi_slot;
                        if (dpi.IsDefault)
                        {
                            SavedDefaultDPI = dpi;
                        }
                        DPIs.Add(dpi);
                    }
                }
                UpdateDpiTable();
            }


            // Baselines are recorded so later edits can be compared with what came from the
            // profile. The previous selection is kept only on an active profile and only if a slot
            // with that Order still exists. Each new slot is wired to OnDPIChange.
            foreach (DPI dpi in DPIs)
            {
                dpi.SavedValue = dpi.Value;
                dpi.SavedYValue = dpi.YValue;
                dpi.SavedLODValue = dpi.LODValue;
                dpi.Selected = Active && dpi.Order == selected_order;
                dpi.OnPropertyChange += OnDPIChange;

                // If the default slot's value differs from the default resolution settled above,
                // SavedDefaultDPI becomes a placeholder with Order -1 and value 0. For example, a
                // default resolution of 1600 with the default slot showing 800 leaves no slot
                // selected on activation.
                if (dpi.IsDefault && dpi.Value != default_dpi_value)
                {
                    SavedDefaultDPI = new DPI(this, -1, 0);
                }
            }

            // Guarantees a non-null SavedDefaultDPI after every populate, so onPropertyChanged can
            // read its Order.
            if (SavedDefaultDPI == null)
            {
                SavedDefaultDPI = new DPI(this, -1, 0);
            }


            ReportRateItems.Clear();
            // The label divides 1000 by the rate's numeric enum value. A value of 1 gives 1000 and
            // a value of 8 gives 125, passed to the Herz_Value format.
            int numReportRates = _supported_dpi_range.getNumSupportedReportRates();
            for (int i = 0; i < numReportRates; i++)
            {
                HIDReportRateItem option = new HIDReportRateItem(this, 
                    string.Format(Resources.Herz_Value, 1000 / (int)_supported_dpi_range.getReportRate(i)), 
                    _supported_dpi_range.getReportRate(i));
                ReportRateItems.Add(option);
            }

            ReportRateWiredItems.Clear();
            // The wired list uses _actual_report_rates, not _supported_wired_report_rates, so its
            // contents follow whichever set InitAsync put there.
            if (_actual_report_rates != null)
            {
                PopulateExtendedReportRates(_actual_report_rates, ReportRateWiredItems);
            }


            // The wireless list comes from the supported wireless set, or from the Feature8060 set
            // on that path.
            ReportRateWirelessItems.Clear();
            if (_supported_wireless_report_rates != null)
            {
                PopulateExtendedReportRates(_supported_wireless_report_rates, ReportRateWirelessItems);
            }

            // The rows are rebuilt from the profile, so the old ones go first.
            foreach (Controllers.Assignment item in Assignments.Concat(GShiftAssignments))
            {
                item.AssignmentActionListChanged -= onAssignmentActionListChanged;
                item.PropertyChanged -= OnAssignmentChanged;
            }
            Assignments.Clear();
            GShiftAssignments.Clear();

            // Shift, profile DPI and stage DPI rows exist only when the profile carries
            // button_group_0, and each only when its assignment type is not NONE.
            if (_profile_data.HasComponent(ComponentId.button_group_0))
            {
                ButtonGroup button_group = _profile_data.GetButtonGroup();

                // Get all assignment type values. If it doesn't have any, ignore.
                // If it has none, keep it as NO_ACTION.
                ModePercentage shift_type = button_group.GetAssignmentType(1);
                ModePercentage profile_dpi_type = button_group.GetAssignmentType(2);
                ModePercentage stage_dpi_type = button_group.GetAssignmentType(0);

                //turn off presets for any devices which do not currently support them
                if (!SupportsDPIY && profile_dpi_type == ModePercentage.PERCENTAGE)
                {
                    // Without Y support, a PERCENTAGE profile-DPI type is turned into MODE, and
                    // SetDpiInfo writes the default value into the profile. Dirty is cleared at
                    // the end of this method, so the change does not show as an edit.
                    _profile_data.SetDpiInfo(default_dpi_value);
                    profile_dpi_type = ModePercentage.MODE;
                }

                // The shift row uses button-group index 1 and is added first, so it is row 1 when
                // present.
                if (shift_type != ModePercentage.NONE)
                {
                    Controllers.Assignment assignment = new Controllers.Assignment(this);
                    assignment.AssignmentActionListChanged += onAssignmentActionListChanged;
                    assignment.PropertyChanged += OnAssignmentChanged;

                    HIDAssignment model = assignment.Model as HIDAssignment;
                    model.Index = 1;
                    model.isGshift = false;
                    model.ComponentID = (int)ComponentId.button_group_0;
                    model.DefaultAction = HIDAction.NO_ACTION;
                    model.PropertyChanged += OnAssignmentChanged;

                    // Rules from SHIFT_BLACKLIST are kept unless the device's product id is among
                    // the rule's exemptions.
                    foreach (HIDActionBlacklistItem blacklist_item in Action.SHIFT_BLACKLIST)
                    {
                        if (blacklist_item is HIDActionBlacklistItem item && IsBlacklistItemApplicable(item))
                        {
                            model.BlacklistRules.Add(item.Action);
                        }
                    }

                    // The stored function at index 1 becomes the row's current action. Its value
                    // is derived from the macro and used to look up a display name, and the action
                    // keeps the original macro.
                    OnboardMacro native_data = new OnboardMacro(button_group, 1);
                    uint default_value = ActionDataConversions.MacroToDefaultActionValue(native_data);
                    KeyValuePair<string, string> actionNamePair = Action.GetActionName(default_value);
                    HIDAction action = new HIDAction(actionNamePair.Key, actionNamePair.Value, default_value, model);
                    action.Macro = native_data;

                    model.InitializedAction = action;
                    // True when no kept blacklist rule has a macro equal, by ==, to the stored
                    // one.
                    bool IsActionSupported = model.BlacklistRules.FirstOrDefault(gaction => action.Macro == gaction.Macro) == null;

                    // Populate all of the actions, update the matching entry's Enabled state to default selected.
                    List<KeyValuePair<uint, string>> assignment_actions = Action.GetRootEntries(4);
                    // The choices come from root group 4. The entry whose macro equals the stored
                    // action's is replaced by the stored action object and selected. When nothing
                    // matches, the row's Action is left as created, and UpdateAssignmentSelections
                    // handles it.
                    foreach (KeyValuePair<uint, string> kv in assignment_actions)
                    {
                        actionNamePair = Action.GetActionName(kv.Key);
                        HIDAction gaction = new HIDAction(actionNamePair.Key, actionNamePair.Value, kv.Key, model);
                        if (action.Macro == gaction.Macro && IsActionSupported)
                        {
                            gaction = action;
                            // Handlers are already attached at this point, so any change
                            // notification this assignment raises reaches OnAssignmentChanged. The
                            // Dirty = false at the end of populateFields covers it.
                            gaction.Model.Action = gaction;
                        }
                        model.Actions.Add(gaction);
                    }

                    Assignments.Add(assignment);
                }

                // The profile-DPI row uses button-group index 2 and root group 5. It matches
                // choices the same way as the shift row, but its blacklist test skips null rules.
                if (profile_dpi_type != ModePercentage.NONE)
                {
                    Controllers.Assignment assignment = new Controllers.Assignment(this);
                    assignment.AssignmentActionListChanged += onAssignmentActionListChanged;
                    assignment.PropertyChanged += OnAssignmentChanged;

                    HIDAssignment model = assignment.Model as HIDAssignment;
                    model.ComponentID = (int)ComponentId.button_group_0;
                    model.Index = 2;
                    model.DefaultAction = HIDAction.NO_ACTION;
                    model.PropertyChanged += OnAssignmentChanged;

                    foreach (HIDActionBlacklistItem blacklist_item in Action.PROFILE_DPI_BLACKLIST)
                    {
                        if (blacklist_item is HIDActionBlacklistItem item && IsBlacklistItemApplicable(item))
                        {
                            model.BlacklistRules.Add(item.Action);
                        }
                    }

                    OnboardMacro native_data = new OnboardMacro(button_group, 2);
                    uint default_value = ActionDataConversions.MacroToDefaultActionValue(native_data);
                    KeyValuePair<string, string> actionNamePair = Action.GetActionName(default_value);
                    HIDAction action = new HIDAction(actionNamePair.Key, actionNamePair.Value, default_value, model);
                    action.Macro = native_data;

                    model.InitializedAction = action;
                    bool IsActionSupported = model.BlacklistRules.FirstOrDefault(gaction =>
                    {
                        if (gaction == null)
                            return false;

                        return action.Macro == gaction.Macro;
                    }) == null;

                    // Populate all of the actions, update the matching entry's Enabled state to default selected.
                    List<KeyValuePair<uint, string>> assignment_actions = Action.GetRootEntries(5);
                    foreach (KeyValuePair<uint, string> kv in assignment_actions)
                    {
                        actionNamePair = Action.GetActionName(kv.Key);
                        HIDAction gaction = new HIDAction(actionNamePair.Key, actionNamePair.Value, kv.Key, model);
                        if (action.Macro == gaction.Macro && IsActionSupported)
                        {
                            gaction = action;
                            gaction.Model.Action = gaction;
                        }
                        model.Actions.Add(gaction);
                    }

                    Assignments.Add(assignment);
                }

                // The stage-DPI row uses button-group index 0 and root group 6, and is added last
                // among the button-group rows.
                if (stage_dpi_type != ModePercentage.NONE)
                {
                    Controllers.Assignment assignment = new Controllers.Assignment(this);
                    assignment.AssignmentActionListChanged += onAssignmentActionListChanged;
                    assignment.PropertyChanged += OnAssignmentChanged;

                    HIDAssignment model = assignment.Model as HIDAssignment;
                    model.ComponentID = (int)ComponentId.button_group_0;
                    model.Index = 0;
                    model.DefaultAction = HIDAction.NO_ACTION;
                    model.PropertyChanged += OnAssignmentChanged;

                    foreach (HIDActionBlacklistItem blacklist_item in Action.STAGE_DPI_BLACKLIST)
                    {
                        if (blacklist_item is HIDActionBlacklistItem item && IsBlacklistItemApplicable(item))
                        {
                            model.BlacklistRules.Add(item.Action);
                        }
                    }

                    OnboardMacro native_data = new OnboardMacro(button_group, 0);
                    uint default_value = ActionDataConversions.MacroToDefaultActionValue(native_data);
                    KeyValuePair<string, string> actionNamePair = Action.GetActionName(default_value);
                    HIDAction action = new HIDAction(actionNamePair.Key, actionNamePair.Value, default_value, model);
                    action.Macro = native_data;

                    model.InitializedAction = action;
                    bool IsActionSupported = model.BlacklistRules.FirstOrDefault(gaction => action.Macro == gaction.Macro) == null;

                    // Populate all of the actions, update the matching entry's Enabled state to default selected.
                    List<KeyValuePair<uint, string>> assignment_actions = Action.GetRootEntries(6);
                    foreach (KeyValuePair<uint, string> kv in assignment_actions)
                    {
                        actionNamePair = Action.GetActionName(kv.Key);
                        HIDAction gaction = new HIDAction(actionNamePair.Key, actionNamePair.Value, kv.Key, model);
                        if (action.Macro == gaction.Macro && IsActionSupported)
                        {
                            gaction = action;
                            gaction.Model.Action = gaction;
                        }
                        model.Actions.Add(gaction);
                    }

                    Assignments.Add(assignment);
                }
            }

            // Extended component ids are probed from xml_extended_button_assignments_2_0 through
            // xml_extended_button_assignments_4_3 in steps of 0x0100. Within each base id B, the
            // ids B+1, B+2 and B+3 are tried in order, and only those the profile contains produce
            // rows.
            if (_f8100.ExtendedAssignments)
            {
                List<Controllers.Assignment> extended_assignments = new List<Controllers.Assignment>();
                for (int component_id = (int)ComponentId.xml_extended_button_assignments_2_0; component_id <= (int)ComponentId.xml_extended_button_assignments_4_3; component_id += 0x0100)
                {
                    for(int index = 1; index <= 3; index++)
                    {
                        int id = component_id + index;
                        if (_profile_data.HasComponent(id))
                        {
                            Controllers.Assignment assignment = new Controllers.Assignment(this);
                            assignment.AssignmentActionListChanged += onAssignmentActionListChanged;
                            assignment.PropertyChanged += OnAssignmentChanged;

                            HIDAssignment model = assignment.Model as HIDAssignment;
                            model.ComponentID = id;
                            // The button's index is its row in Assignments, which
                            // CheckProfileCycleWarning looks it up by.
                            model.Index = Assignments.Count;
                            model.IsExtended = true;
                            model.DefaultAction = HIDAction.NO_ACTION;
                            model.PropertyChanged += OnAssignmentChanged;

                            // The function is read by row position, so any button-group rows shift
                            // the extended indexes. For example, when all three button-group rows
                            // exist, the first extended button reads and writes index 3.
                            OnboardMacro native_data = _profile_data.GetButtonFunctions(model.Index);
                            // The row counts as enabled unless the stored button behaviour is
                            // DISABLED.
                            model.InitializedEnabled = !(native_data.button_behavior == Feature8100.BUTTON_BEHAVIOR.DISABLED);
                            uint default_value = ActionDataConversions.MacroToDefaultActionValue(native_data);
                            KeyValuePair<string, string> actionNamePair = Action.GetActionName(default_value);
                            HIDAction action = new HIDAction(actionNamePair.Key, actionNamePair.Value, default_value, model);
                            action.Macro = native_data;

                            foreach (HIDActionBlacklistItem blacklist_item in Action.BLACKLIST)
                            {
                                if (blacklist_item is HIDActionBlacklistItem item && IsBlacklistItemApplicable(item))
                                {
                                    model.BlacklistRules.Add(item.Action);
                                }
                            }

                            model.InitializedAction = action;
                            bool IsActionSupported = model.BlacklistRules.FirstOrDefault(gaction =>
                            {
                                return action.Macro == gaction.Macro;
                            }) == null;

                            // Populate all of the actions, update the matching entry's Enabled state to default selected.
                            List<KeyValuePair<uint, string>> assignment_actions = Action.GetAllEntries();
                            foreach (KeyValuePair<uint, string> kv in assignment_actions)
                            {
                                // The G-shift root entry is left out of an ordinary button's
                                // choices, while the shift-layer rows below keep the full list.
                                if (kv.Key == Action.GetGShiftRoot())
                                    continue;

                                actionNamePair = Action.GetActionName(kv.Key);
                                HIDAction gaction = new HIDAction(actionNamePair.Key, actionNamePair.Value, kv.Key, model);
                                if (action.Macro == gaction.Macro && IsActionSupported)
                                {
                                    gaction = action;
                                    gaction.Model.Action = gaction;
                                }
                                model.Actions.Add(gaction);
                            }

                            // The cache is built once the action list is complete, and
                            // UpdateAssignmentSelections rebuilds it after the selection is
                            // settled.
                            assignment.GenerateAssignmentCache();

                            Assignments.Add(assignment);

                            // Shift-layer rows come only from the last component range and only
                            // for indexes 2 and 3. Each shares its button's ComponentID, which
                            // OnAssignmentChanged uses to find it.
                            if (component_id == (int)ComponentId.xml_extended_button_assignments_4_3)
                            {
                                if (index > 1)
                                {
                                    Controllers.Assignment gassignment = new Controllers.Assignment(this);
                                    gassignment.AssignmentActionListChanged += onAssignmentActionListChanged;
                                    gassignment.PropertyChanged += OnAssignmentChanged;

                                    HIDAssignment gmodel = gassignment.Model as HIDAssignment;
                                    gmodel.ComponentID = id;
                                    gmodel.Index = GShiftAssignments.Count;
                                    gmodel.IsExtended = true;
                                    gmodel.isGshift = true;
                                    gmodel.DefaultAction = HIDAction.NO_ACTION;
                                    gmodel.PropertyChanged += OnAssignmentChanged;

                                    // Read by shift-row position, so the first shift row uses
                                    // index 0 and the second index 1.
                                    OnboardMacro gnative_data = _profile_data.GetGShiftFunction(gmodel.Index);
                                    gmodel.InitializedEnabled = !(gnative_data.button_behavior == Feature8100.BUTTON_BEHAVIOR.DISABLED);
                                    uint gdefault_value = ActionDataConversions.MacroToDefaultActionValue(gnative_data);
                                    KeyValuePair<string, string> gactionNamePair = Action.GetActionName(gdefault_value);
                                    HIDAction gaction = new HIDAction(
                                        gactionNamePair.Key,
                                        gactionNamePair.Value,
                                        gdefault_value,
                                        gmodel);
                                    gaction.Macro = gnative_data;

                                    foreach (HIDActionBlacklistItem blacklist_item in Action.BLACKLIST)
                                    {
                                        HIDActionBlacklistItem item = blacklist_item as HIDActionBlacklistItem;
                                        if (item == null)
                                        {
                                            continue;
                                        }

                                        // The exemption check repeats IsBlacklistItemApplicable.
                                        // In addition, the rule whose macro has function page 0x81
                                        // and opcode 0x29 is never added for shift-layer rows.
                                        bool should_add = true;
                                        if (item.Exemptions != null)
                                        {
                                            int num_matching_exceptions = (
                                                from product_id in item.Exemptions
                                                where product_id == _hidppDevice.ProductId
                                                select product_id
                                                ).Count();

                                            if (num_matching_exceptions > 0)
                                            {
                                                should_add = false;
                                            }
                                        }


                                        if (should_add && !(item.Action.Macro.function_page == 0x81 && (int)item.Action.Macro.function_opcode == 0x29))
                                        {
                                            gmodel.BlacklistRules.Add(item.Action);
                                        }
                                    }

                                    gmodel.InitializedAction = gaction;
                                    // Same matching as for ordinary buttons: the stored shift
                                    // action is selected only if no kept rule has an equal macro.
                                    bool gIsActionSupported = gmodel.BlacklistRules.FirstOrDefault(rule =>
                                    {
                                        return gaction.Macro == rule.Macro;
                                    }) == null;

                                    // Populate all of the actions, update the matching entry's Enabled state to default selected.
                                    List<KeyValuePair<uint, string>> gassignment_actions = Action.GetAllEntries();
                                    foreach (KeyValuePair<uint, string> kv in gassignment_actions)
                                    {
                                        actionNamePair = Action.GetActionName(kv.Key);
                                        HIDAction gentry = new HIDAction(actionNamePair.Key, actionNamePair.Value, kv.Key, gmodel);
                                        if (gaction.Macro == gentry.Macro && gIsActionSupported)
                                        {
                                            gentry = gaction;
                                            gentry.Model.Action = gentry;
                                        }
                                        gmodel.Actions.Add(gentry);
                                    }

                                    gassignment.GenerateAssignmentCache();

                                    GShiftAssignments.Add(gassignment);
                                }
                            }
                        }
                    }
                }
            }

            // Runs after every list is built, because it numbers rows by final position and
            // resolves rows that found no matching choice.
            UpdateAssignmentSelections();

            // Analog values are reloaded from the profile on every populate, including after Reset
            // and Refresh.
            if (_analog_buttons != null)
            {
                _analog_buttons.ActivateUI = Active;

                // The handler is detached while the stored mix is assigned, so loading does not
                // write the value back or set Dirty.
                _analog_buttons.MasterMixChanged -= OnMasterMixChanged;
                _analog_buttons.MasterMix = _profile_data.GetMasterMix();
                _analog_buttons.MasterMixChanged += OnMasterMixChanged;

                // Each change writes all four settings of its button back, so all four are read
                // before any is set.
                for (int i = 0; i < _analog_buttons.AnalogButtonsCollection.Count; i++)
                {
                    AnalogButton button = _analog_buttons.AnalogButtonsCollection[i];
                    ulong index = (ulong)i;
                    int actuation_point = _profile_data.GetActuationPoint(index);
                    int rapid_trigger_sensitivity = _profile_data.GetRapidTriggerSensitivity(index);
                    bool rapid_trigger_enabled = _profile_data.GetRapidTriggerEnable(index);
                    int haptic_level = _profile_data.GetHapticLevel(index);
                    button.ActuationPoint = actuation_point;
                    button.RapidTriggerSensitivity = rapid_trigger_sensitivity;
                    button.IsRapidTriggerEnabled = rapid_trigger_enabled;
                    button.HapticLevel = haptic_level;
                    // Every setter above fires OnAnalogButtonPropertyChanged and writes all four
                    // values back. Save then records the loaded values as the button's saved
                    // state.
                    button.Save();
                }
            }


            HIDDevice mouseDevice = Device as HIDDevice;
            // Runs only for a non-host-mode HIDDevice with Feature80E0. A ResponseError from
            // either call is swallowed and leaves the profile as it was; any other exception is
            // not caught.
            if (mouseDevice != null && !mouseDevice.IsInHostMode && SupportsBunnyHopping)
            {
                try
                {
                    Feature80E0.State feature_state = _f80E0.GetState();
                    if (feature_state.wheel_status == Feature80E0.WheelStatus.HOST)
                    {
                        // While the wheel reports HOST status, a timeout of 0 is written into the
                        // profile on each populate.
                        _profile_data.SetBunnyHoppingTimeout(0);
                    }

                    // The profile takes its dual power setting from the device's current mode
                    // rather than from the stored data.
                    _profile_data.SetDualPowerManagement(mouseDevice.IsUsingDualPowerMode);

                }
                catch (ResponseError)
                {
                }
            }

            // base, as in the constructor, so the setter compares a new choice with the profile's.
            base.LightingEffectID = LightingEffectID;
            // These properties are computed from _profile_data on each read, so raising them
            // refreshes every binding after the data object was replaced.
            foreach (string name in new[] { "Title", "ReportRate", "ReportRateWired", "ReportRateWireless", "BunnyHoppingEnabled", "BunnyHoppingTimeout", "LightingEffectID", "SelectedColor", "IsColorVisible" })
            {
                OnPropertyChanged(name);
            }

            // A profile that was just loaded, reset or restored is unmodified.
            Dirty = false;
        }

        /// <summary>
        /// Any change on a slot rewrites the whole table. The advanced variant runs whenever
        /// Feature2202 exists, so Y and LOD are written even when the sensor lacks Y support.
        /// </summary>
        void OnDPIChange(DPI dpi, PropertyChangedEventArgs e)
        {
            if (SupportsAdvancedDPIFeature)
            {
                UpdateDpiAdvancedTable();
            }
            else
            {
                UpdateDpiTable();
            }
        }

        /// <summary>
        /// Writes each slot's value and the default slot into the profile's DPI table. A disabled
        /// slot is stored as 0, the empty slot populateFields reads back as disabled.
        /// </summary>
        void UpdateDpiTable()
        {
            OnboardProfileDpiData dpi_data = _profile_data.GetDpiData();
            // The loop stops at the shorter of the slot list and the table, so a table shorter
            // than five entries keeps its extra slots unwritten.
            for (int i = 0; i < DPIs.Count && i < dpi_data.resolution.Count; i++)
            {
                uint value = DPIs[i].Enabled ? (uint)DPIs[i].Value : 0;
                dpi_data.resolution[i] = value;
                // A list-type table reads its slots from dpi_list, so that is written too.
                if (dpi_data.dpi_list_type == 0 && i < dpi_data.dpi_list.Count)
                {
                    dpi_data.dpi_list[i] = value;
                }
                // If several slots are marked default, the last one wins. For example, defaults on
                // slots 1 and 3 store index 2.
                if (DPIs[i].IsDefault)
                {
                    dpi_data.default_dpi_index = i;
                }
            }
        }

        /// <summary>
        /// The slot table, plus each slot's Y value and LOD and whether all slots are linked.
        /// </summary>
        void UpdateDpiAdvancedTable()
        {
            UpdateDpiTable();
            OnboardProfileDpiData dpi_data = _profile_data.GetDpiData();
            // Y values follow the same rule as X: a disabled slot is stored as 0. LOD is written
            // only when supported and within the table's length.
            for (int i = 0; i < DPIs.Count && i < dpi_data.resolution_y.Count; i++)
            {
                dpi_data.resolution_y[i] = DPIs[i].Enabled ? (uint)DPIs[i].YValue : 0;
                if (SupportsLOD && i < dpi_data.lod.Count)
                {
                    dpi_data.lod[i] = (byte)DPIs[i].LODValue;
                }
            }
            // One unlinked slot is enough to store the table as unlinked.
            dpi_data.is_linked = DPIs.All(d => d.IsLinked);
        }

        /// <summary>
        /// Fires when the analog model's MasterMix changes. The value is written immediately, and
        /// the profile becomes dirty.
        /// </summary>
        void OnMasterMixChanged(object sender, EventArgs e)
        {
            _profile_data.SetMasterMix(_analog_buttons.MasterMix);
            Dirty = true;
        }

        /// <summary>
        /// Both the Assignment and its HIDAssignment model are subscribed, so the sender may be
        /// either. Only an Action change does anything. A shift-layer row writes its shift
        /// function; an ordinary row writes its button function and keeps the matching shift row in
        /// step with any G-shift choice.
        /// </summary>
        void OnAssignmentChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Action")
            {
                Controllers.Assignment assignment = sender as Controllers.Assignment;

                HIDAssignment hid_assignment = null;

                if (assignment == null)
                {
                    hid_assignment = sender as HIDAssignment;
                } 
                else
                {
                    hid_assignment = assignment.Model as HIDAssignment;
                }

                if (hid_assignment == null)
                {
                    return;
                }

                bool is_gshift = hid_assignment.isGshift;
                HIDAction hid_action = hid_assignment.Action as HIDAction;
                if (hid_action == null)
                {
                    return;
                }

                if (is_gshift)
                {
                    _profile_data.SetGShiftFunction(hid_assignment.Index, hid_action.Macro);
                }
                else
                {
                    // The previous function is read before it is overwritten, to tell whether the
                    // button was the G-shift key until now.
                    Feature8100.OnboardMacro button_function = _profile_data.GetButtonFunctions(hid_assignment.Index);

                    _profile_data.SetButtonFunctions(hid_assignment.Index, hid_action.Macro);
                    if (button_function.button_behavior == Feature8100.BUTTON_BEHAVIOR.FUNCTION_EXECUTION &&
                        button_function.function_opcode == Feature8100.FUNCTION_OPCODES.G_SHIFT)
                    {
                        // A button's shift-layer entry carries the button's component; few
                        // buttons have one.
                        Controllers.Assignment gaction_holder = GShiftAssignments.FirstOrDefault(g => (g.Model as HIDAssignment).ComponentID == hid_assignment.ComponentID);
                        if(gaction_holder != null)
                        {
                            HIDAssignment gholder = gaction_holder.Model as HIDAssignment;
                            if (gholder != null)
                            {
                                // Leaving G-shift: the shift row gets back its loaded enabled
                                // state, selects the first entry whose macro is a NO_ACTION
                                // function, and drops the G_SHIFT entry from its list.
                                gholder.IsEnabled = gholder.InitializedEnabled;
                                Action rootAction = gholder.Actions.FirstOrDefault(
                                gaction => {
                                    HIDAction haction = gaction as HIDAction;
                                    if (haction == null)
                                    {
                                        return false;
                                    }

                                    return haction.Macro.button_behavior == Feature8100.BUTTON_BEHAVIOR.FUNCTION_EXECUTION &&
                                        haction.Macro.function_opcode == Feature8100.FUNCTION_OPCODES.NO_ACTION;
                                }
                                );
                                // Assigning Action on the shift row may raise its own change
                                // notification, which comes back through OnAssignmentChanged and
                                // writes the shift function.
                                gholder.Action = rootAction;
                                Action gAction = gholder.Actions.FirstOrDefault(
                                gaction => {
                                    HIDAction haction = gaction as HIDAction;
                                    if (haction == null)
                                    {
                                        return false;
                                    }

                                    return haction.Macro.button_behavior == Feature8100.BUTTON_BEHAVIOR.FUNCTION_EXECUTION &&
                                        haction.Macro.function_opcode == Feature8100.FUNCTION_OPCODES.G_SHIFT;
                                }
                                );
                                gholder.Actions.Remove(gAction);
                                gaction_holder.GenerateAssignmentCache();
                            }
                        }


                    }
                    // Becoming G-shift: the shift row is disabled, and the button's own G_SHIFT
                    // action is added to its list if missing and selected there.
                    if (hid_action.Macro.button_behavior == Feature8100.BUTTON_BEHAVIOR.FUNCTION_EXECUTION &&
                        hid_action.Macro.function_opcode == Feature8100.FUNCTION_OPCODES.G_SHIFT)
                    {
                        Controllers.Assignment gaction_holder = GShiftAssignments.FirstOrDefault(g => (g.Model as HIDAssignment).ComponentID == hid_assignment.ComponentID);
                        if(gaction_holder != null)
                        {
                            HIDAssignment gholder = gaction_holder.Model as HIDAssignment;
                            if (gholder != null)
                            {
                                gholder.IsEnabled = false;
                                if (!gholder.Actions.Contains(hid_action))
                                {
                                    gholder.Actions.Add(hid_action);
                                    gaction_holder.GenerateAssignmentCache();
                                }
                                gholder.Action = hid_action;
                            }
                        }


                    }
                }

                // Set for every Action change, including one on a shift-layer row.
                Dirty = true;

                OnPropertyChanged("Assignments");
            }
        }

        /// <summary>
        /// Runs once every assignment is built. An assignment whose stored action matched no entry
        /// of its list gets its default action when the stored one is blacklisted or invalid, and
        /// otherwise keeps the stored one, which is added to its list. Rows are numbered from 1 in
        /// list order, and each combo is rebuilt from its list.
        /// </summary>
        void UpdateAssignmentSelections()
        {
            foreach (ObservableCollection<Controllers.Assignment> assignments in new[] { Assignments, GShiftAssignments })
            {
                for (int i = 0; i < assignments.Count; i++)
                {
                    Controllers.Assignment assignment = assignments[i];
                    // Rows are numbered from 1 within each list separately, so the first shift row
                    // is also number 1.
                    assignment.VisibleIndex = i + 1;

                    HIDAssignment model = assignment.Model as HIDAssignment;
                    if (model != null && model.Action == null)
                    {
                        HIDAction initialized = model.InitializedAction;
                        // Compares the stored macro with each kept rule's macro using ==.
                        bool is_blacklisted = model.BlacklistRules.FirstOrDefault(rule => rule.Macro == initialized.Macro) != null;
                        if (is_blacklisted || initialized.Title == Resources.Action_Invalid)
                        {
                            // A temporary action built from DefaultAction supplies the macro to
                            // search for. If no choice has that macro, Action ends up null.
                            OnboardMacro default_macro = new HIDAction("", "", model.DefaultAction, model).Macro;
                            model.Action = model.Actions.FirstOrDefault(item => item is HIDAction && (item as HIDAction).Macro == default_macro);
                        }
                        else
                        {
                            // The stored action is appended, so the list contains the item the row
                            // shows.
                            model.Actions.Add(initialized);
                            model.Action = initialized;
                        }
                    }

                    assignment.GenerateAssignmentCache();
                }
            }
        }

        /// <summary>
        /// The dialog gets a callback that parses the imported text into the analog button
        /// collection and reports success. This command needs _analog_buttons, which exists only on
        /// devices with Feature1B0C.
        /// </summary>
        private void ExecuteImportHITSCode()
        {
            Messenger.Instance.SendToAllSubscribers(
                new ShowHITSCodeImportDialog((importedCode) =>
                {
                    var parser = new HITSCodeParser(
                        this._analog_buttons.AnalogButtonsCollection,
                        this._analog_buttons.Metadata);

                    var parseSuccess = parser.TryParse(importedCode);

                    // A successful parse sets the button properties, which
                    // OnAnalogButtonPropertyChanged writes into the profile. The explicit Dirty
                    // also covers a parse that changed nothing.
                    if (parseSuccess)
                    {
                        Dirty = true;
                    }

                    return parseSuccess;
                })
            );
        }

        /// <summary>
        /// The code is generated from the current button values, including unsaved edits, and shown
        /// in a share dialog.
        /// </summary>
        private void ExecuteShareHITSCode()
        {
            var generator = new HITSCodeGenerator(this._analog_buttons.AnalogButtonsCollection);

            var code = generator.Generate();

            Messenger.Instance.SendToAllSubscribers(new ShowHITSCodeShareDialog(code));
        }


        /// <summary>
        /// The getter shows a display name that can fall back to a numbered label, while the setter
        /// compares with the raw stored name. For example, setting the fallback label on an unnamed
        /// profile stores it as the real name.
        /// </summary>
        public string Title
        {
            get
            {
                return GetProfileDisplayName();
            }
            set
            {
                // Raw comparison, so a name differing only in spacing still counts as a change.
                if (value != _profile_data.GetProfileName())
                {
                    _profile_data.SetProfileName(value);
                    base.Title = value;
                    Dirty = true;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Sector reads from this entry, so replacing it changes where Write, Refresh and
        /// LoadOOBProfile go.
        /// </summary>
        public OnboardProfileDirectoryEntry OnboardProfileDirectoryEntry
        {
            get
            {
                return _profile_directory_entry;
            }
            set
            {
                if (value != _profile_directory_entry)
                {
                    _profile_directory_entry = value;
                    OnPropertyChanged("OnboardProfileDirectoryEntry");
                }
            }
        }

        /// <summary>
        /// Only a real change of value raises PropertyChanged and OnModifiedStateChanged.
        /// </summary>
        public bool Dirty
        {
            get
            {
                return _dirty;
            }
            set
            {
                if (value != _dirty)
                {
                    _dirty = value;
                    OnPropertyChanged("Dirty");

                    // Invoke is synchronous and runs at Render priority. The modified-state event
                    // always reaches subscribers on the UI thread, and the setter returns only
                    // afterwards.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        OnModifiedStateChanged?.Invoke(this, new OnModifiedStateChangedEventArgs { IsModified = value });
                    },
                    DispatcherPriority.Render, _cancellation_token_source.Token);
                }
            }
        }

        /// <summary>
        /// The base value and the directory entry are changed together, so the next directory write
        /// in Write stores the new state.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                if (value != base.Enabled)
                {
                    base.Enabled = value;
                    _profile_directory_entry.Enabled = value;
                    base.Enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        public int Sector
        {
            get
            {
                return _profile_directory_entry.Sector;
            }
        }

        /// <summary>
        /// On a Bluetooth connection the getter always reports REPORT_RATE_125, and any write is
        /// ignored without setting Dirty.
        /// </summary>
        public ReportRate ReportRate
        {
            get
            {
                if (!SupportsAnyReportRate)
                {
                    return ReportRate.REPORT_RATE_125;
                }
                return _profile_data.GetReportRate();
            }
            set
            {
                if (SupportsAnyReportRate && value != _profile_data.GetReportRate())
                {
                    _profile_data.SetReportRate(value);
                    Dirty = true;
                    OnPropertyChanged("ReportRate");
                }
            }
        }

        /// <summary>
        /// No connection check here: the extended wired rate is read and written whatever
        /// Feature8061 or the connection reports.
        /// </summary>
        public ReportRateExtended ReportRateWired
        {
            get
            {
                return _profile_data.GetReportRateWired();
            }
            set
            {
                if (value != _profile_data.GetReportRateWired())
                {
                    _profile_data.SetReportRateWired(value);
                    Dirty = true;
                    OnPropertyChanged("ReportRateWired");
                }
            }
        }

        /// <summary>
        /// Same as ReportRateWired, for the wireless rate.
        /// </summary>
        public ReportRateExtended ReportRateWireless
        {
            get
            {
                return _profile_data.GetReportRateWireless();
            }
            set
            {
                if (value != _profile_data.GetReportRateWireless())
                {
                    _profile_data.SetReportRateWireless(value);
                    Dirty = true;
                    OnPropertyChanged("ReportRateWireless");
                }
            }
        }

        /// <summary>
        /// The timeout range in milliseconds is from 100 to 1000 inclusive, with the minimum equal
        /// to the default.
        /// </summary>
        public static uint BunnyHoppingTimeoutMax => 1000;
        public static uint BunnyHoppingTimeoutMin => s_bunny_hopping_timeout_default;

        /// <summary>
        /// The stored byte is converted to milliseconds. Any converted value below 100 or above
        /// 1000, such as 0 or 1500, reads as the default 100, so a disabled timeout shows 100 here.
        /// </summary>
        public uint BunnyHoppingTimeout
        {
            get
            {
                uint timeout = BunnyHoppingHelper.ConvertTimeoutToMs(_profile_data.GetBunnyHoppingTimeout());

                if (timeout > BunnyHoppingTimeoutMax || timeout < BunnyHoppingTimeoutMin)
                {
                    timeout = s_bunny_hopping_timeout_default;
                }

                return timeout;
            }
            set
            {
                // The setter does not compare or clamp. Every assignment writes the converted byte
                // and sets Dirty, even when the value is unchanged.
                byte native_timeout = BunnyHoppingHelper.ConvertTimeoutToByte(value);
                _profile_data.SetBunnyHoppingTimeout(native_timeout);
                Dirty = true;
                OnPropertyChanged("BunnyHoppingTimeout");
            }
        }

        /// <summary>
        /// Switching off caches the current milliseconds and stores 0. Switching on writes the
        /// cache back only when the stored timeout differs from it. For example, 300 ms switched
        /// off stores 0 and caches 300; switched on, 0 differs from 300, so 300 is written again.
        /// </summary>
        public bool BunnyHoppingEnabled
        {
            get
            {
                return BunnyHoppingHelper.IsBunnyHoppingEnabled(_profile_data.GetBunnyHoppingTimeout());
            }
            set
            {
                bool isCurrentlyEnabled = BunnyHoppingHelper.IsBunnyHoppingEnabled(_profile_data.GetBunnyHoppingTimeout());
                if (value != isCurrentlyEnabled)
                {
                    if (!value)
                    {
                        _bunny_hopping_timeout_cache = BunnyHoppingTimeout;
                        _profile_data.SetBunnyHoppingTimeout(0);
                    }
                    else if (value && BunnyHoppingHelper.ConvertTimeoutToMs(_profile_data.GetBunnyHoppingTimeout()) != _bunny_hopping_timeout_cache)
                    {
                        // Goes through the BunnyHoppingTimeout setter, so the byte conversion and
                        // Dirty apply.
                        BunnyHoppingTimeout = _bunny_hopping_timeout_cache;
                        OnPropertyChanged("BunnyHoppingTimeout");
                    }

                    Dirty = true;
                    OnPropertyChanged("BunnyHoppingEnabled");
                }
            }
        }

        /// <summary>
        /// Makes the next switch-on restore 100 ms instead of the last cached value.
        /// </summary>
        public void ResetBunnyHoppingTimeoutCache()
        {
            _bunny_hopping_timeout_cache = s_bunny_hopping_timeout_default;
        }

        public AnalogButtons AnalogButtons
        {
            get { return _analog_buttons; }
        }

        public AnalogButtonSelection AnalogButtonSelection
        {
            get { return _analog_button_selection; }
        }

        /// <summary>
        /// Only FIXED and pulsing-breathing effects carry a single colour here. Every other effect
        /// yields black, which the LightingEffectID setter replaces with _defaultColor.
        /// </summary>
        private System.Drawing.Color GetColorFrom8070(Feature8070.EffectData effect)
        {
            System.Drawing.Color result = System.Drawing.Color.FromArgb(0, 0, 0);
            switch (effect.effect_id)
            {
                case Feature8070.EFFECT_ID.FIXED:
                    return new Feature8070.EffectDataFixed(effect).color;
                case Feature8070.EFFECT_ID.PULSING_BREATHING_WAVEFORM:
                    return new Feature8070.EffectDataPulsingBreathingWaveform(effect).color;
                default:
                    return result;
            }
        }

        private System.Drawing.Color GetColorFrom8071(Feature8071.EffectData effect)
        {
            System.Drawing.Color result = System.Drawing.Color.FromArgb(0, 0, 0);
            switch (effect.effect_id)
            {
                case Feature8071.EFFECT_ID.FIXED:
                    return new Feature8071.EffectDataFixed(effect).color;
                case Feature8071.EFFECT_ID.PULSING_BREATHING_WAVEFORM:
                    return new Feature8071.EffectDataPulsingBreathingWaveform(effect).color;
                default:
                    return result;
            }
        }

        /// <summary>
        /// Reads zones in the order logo, side, cluster 0 active, cluster 1 active, and takes the
        /// first whose effect is not DISABLED. When none qualifies, the colour is black.
        /// </summary>
        public Color SelectedColor
        {
            get
            {
                System.Drawing.Color drawing_color = System.Drawing.Color.FromArgb(0, 0, 0);

                if (_profile_data.HasComponent(ComponentId.logo) &&
                    _profile_data.GetLogoLighting().effect_id != Feature8070.EFFECT_ID.DISABLED)
                {
                    drawing_color = GetColorFrom8070(_profile_data.GetLogoLighting());
                } 
                else if (_profile_data.HasComponent(ComponentId.side) &&
                    _profile_data.GetSideLighting().effect_id != Feature8070.EFFECT_ID.DISABLED)
                {
                    drawing_color = GetColorFrom8070(_profile_data.GetSideLighting());
                } 
                else if (_profile_data.HasComponent(ComponentId.cluster_0_active) &&
                    _profile_data.GetCluster0Active().effect_id != Feature8071.EFFECT_ID.DISABLED)
                {
                    drawing_color = GetColorFrom8071(_profile_data.GetCluster0Active());
                } 
                else if (_profile_data.HasComponent(ComponentId.cluster_1_active) &&
                    _profile_data.GetCluster1Active().effect_id != Feature8071.EFFECT_ID.DISABLED)
                {
                    drawing_color = GetColorFrom8071(_profile_data.GetCluster1Active());
                }

                return Color.FromRgb(drawing_color.R, drawing_color.G, drawing_color.B);
            }
            set
            {
                if (value != SelectedColor)
                {
                    System.Drawing.Color drawing_color = System.Drawing.Color.FromArgb(value.R, value.G, value.B);
                    // Power-save and passive zones get half of each channel by integer division.
                    // For example, (200, 100, 51) becomes (100, 50, 25).
                    System.Drawing.Color power_save_color = System.Drawing.Color.FromArgb(value.R / 2, value.G / 2, value.B / 2);

                    // The current effect id is cast to the Feature8070 enum, and the Feature8071
                    // zones are updated under the same case labels. For any other effect no zone
                    // changes, but Dirty and the notification below still happen.
                    switch ((Feature8070.EFFECT_ID)LightingEffectID)
                    {
                        case Feature8070.EFFECT_ID.FIXED:
                            if (_profile_data.HasComponent(ComponentId.logo))
                            {
                                Feature8070.EffectDataFixed new_logo_effect = new Feature8070.EffectDataFixed(_profile_data.GetLogoLighting());
                                if (new_logo_effect.color != drawing_color)
                                {
                                    new_logo_effect.color = drawing_color;
                                    Dirty = true;
                                }
                                _profile_data.SetLogoLighting(new_logo_effect);
                            }
                            if (_profile_data.HasComponent(ComponentId.side))
                            {
                                Feature8070.EffectDataFixed new_side_effect = new Feature8070.EffectDataFixed(_profile_data.GetSideLighting());
                                if (new_side_effect.color != drawing_color)
                                {
                                    new_side_effect.color = drawing_color;
                                    Dirty = true;
                                }
                                _profile_data.SetSideLighting(new_side_effect);
                            }
                            if (_profile_data.HasComponent(ComponentId.logo_power_save))
                            {
                                Feature8071.EffectDataFixed new_logo_effect = new Feature8071.EffectDataFixed(_profile_data.GetLogoPowerSaveLighting());
                                if (new_logo_effect.color != power_save_color)
                                {
                                    new_logo_effect.color = power_save_color;
                                    Dirty = true;
                                }
                                _profile_data.SetLogoPowerSaveLighting(new_logo_effect);
                            }
                            if (_profile_data.HasComponent(ComponentId.side_power_save))
                            {
                                Feature8071.EffectDataFixed new_side_effect = new Feature8071.EffectDataFixed(_profile_data.GetSidePowerSaveLighting());
                                if (new_side_effect.color != power_save_color)
                                {
                                    new_side_effect.color = power_save_color;
                                    Dirty = true;
                                }
                                _profile_data.SetSidePowerSaveLighting(new_side_effect);
                            }
                            if (_profile_data.HasComponent(ComponentId.cluster_0_active))
                            {
                                Feature8071.EffectDataFixed new_cluster0_effect = new Feature8071.EffectDataFixed(_profile_data.GetCluster0Active());
                                if (new_cluster0_effect.color != drawing_color)
                                {
                                    new_cluster0_effect.color = drawing_color;
                                    Dirty = true;
                                }
                                _profile_data.SetCluster0Active(new_cluster0_effect);
                            }
                            if (_profile_data.HasComponent(ComponentId.cluster_1_active))
                            {
                                Feature8071.EffectDataFixed new_cluster1_effect = new Feature8071.EffectDataFixed(_profile_data.GetCluster1Active());
                                if (new_cluster1_effect.color != drawing_color)
                                {
                                    new_cluster1_effect.color = drawing_color;
                                    Dirty = true;
                                }
                                _profile_data.SetCluster1Active(new_cluster1_effect);
                            }
                            if (_profile_data.HasComponent(ComponentId.cluster_0_passive))
                            {
                                Feature8071.EffectDataFixed new_cluster0_passive = new Feature8071.EffectDataFixed(_profile_data.GetCluster0Passive());
                                if (new_cluster0_passive.color != power_save_color)
                                {
                                    new_cluster0_passive.color = power_save_color;
                                    Dirty = true;
                                }
                                _profile_data.SetCluster0Passive(new_cluster0_passive);
                            }
                            if (_profile_data.HasComponent(ComponentId.cluster_1_passive))
                            {
                                Feature8071.EffectDataFixed new_cluster1_passive = new Feature8071.EffectDataFixed(_profile_data.GetCluster1Passive());
                                if (new_cluster1_passive.color != power_save_color)
                                {
                                    new_cluster1_passive.color = power_save_color;
                                    Dirty = true;
                                }
                                _profile_data.SetCluster1Passive(new_cluster1_passive);
                            }
                            break;
                        case Feature8070.EFFECT_ID.PULSING_BREATHING_WAVEFORM:
                            if (_profile_data.HasComponent(ComponentId.logo))
                            {
                                Feature8070.EffectDataPulsingBreathingWaveform new_logo_effect = new Feature8070.EffectDataPulsingBreathingWaveform(_profile_data.GetLogoLighting());
                                if (new_logo_effect.color != drawing_color)
                                {
                                    new_logo_effect.color = drawing_color;
                                    Dirty = true;
                                }
                                _profile_data.SetLogoLighting(new_logo_effect);
                            }
                            if (_profile_data.HasComponent(ComponentId.side))
                            {
                                Feature8070.EffectDataPulsingBreathingWaveform new_side_effect = new Feature8070.EffectDataPulsingBreathingWaveform(_profile_data.GetSideLighting());
                                if (new_side_effect.color != drawing_color)
                                {
                                    new_side_effect.color = drawing_color;
                                    Dirty = true;
                                }
                                _profile_data.SetSideLighting(new_side_effect);
                            }
                            if (_profile_data.HasComponent(ComponentId.logo_power_save))
                            {
                                Feature8071.EffectDataPulsingBreathingWaveform new_logo_effect = new Feature8071.EffectDataPulsingBreathingWaveform(_profile_data.GetLogoPowerSaveLighting());
                                if (new_logo_effect.color != power_save_color)
                                {
                                    new_logo_effect.color = power_save_color;
                                    Dirty = true;
                                }
                                _profile_data.SetLogoPowerSaveLighting(new_logo_effect);
                            }
                            if (_profile_data.HasComponent(ComponentId.side_power_save))
                            {
                                Feature8071.EffectDataPulsingBreathingWaveform new_side_effect = new Feature8071.EffectDataPulsingBreathingWaveform(_profile_data.GetSidePowerSaveLighting());
                                if (new_side_effect.color != power_save_color)
                                {
                                    new_side_effect.color = power_save_color;
                                    Dirty = true;
                                }
                                _profile_data.SetSidePowerSaveLighting(new_side_effect);
                            }
                            if (_profile_data.HasComponent(ComponentId.cluster_0_active))
                            {
                                Feature8071.EffectDataPulsingBreathingWaveform new_cluster0_effect = new Feature8071.EffectDataPulsingBreathingWaveform(_profile_data.GetCluster0Active());
                                if (new_cluster0_effect.color != drawing_color)
                                {
                                    new_cluster0_effect.color = drawing_color;
                                    Dirty = true;
                                }
                                _profile_data.SetCluster0Active(new_cluster0_effect);
                            }
                            if (_profile_data.HasComponent(ComponentId.cluster_1_active))
                            {
                                Feature8071.EffectDataPulsingBreathingWaveform new_cluster1_effect = new Feature8071.EffectDataPulsingBreathingWaveform(_profile_data.GetCluster1Active());
                                if (new_cluster1_effect.color != drawing_color)
                                {
                                    new_cluster1_effect.color = drawing_color;
                                    Dirty = true;
                                }
                                _profile_data.SetCluster1Active(new_cluster1_effect);
                            }
                            if (_profile_data.HasComponent(ComponentId.cluster_0_passive))
                            {
                                Feature8071.EffectDataPulsingBreathingWaveform new_cluster0_passive = new Feature8071.EffectDataPulsingBreathingWaveform(_profile_data.GetCluster0Passive());
                                if (new_cluster0_passive.color != power_save_color)
                                {
                                    new_cluster0_passive.color = power_save_color;
                                    Dirty = true;
                                }
                                _profile_data.SetCluster0Passive(new_cluster0_passive);
                            }
                            if (_profile_data.HasComponent(ComponentId.cluster_1_passive))
                            {
                                Feature8071.EffectDataPulsingBreathingWaveform new_cluster1_passive = new Feature8071.EffectDataPulsingBreathingWaveform(_profile_data.GetCluster1Passive());
                                if (new_cluster1_passive.color != power_save_color)
                                {
                                    new_cluster1_passive.color = power_save_color;
                                    Dirty = true;
                                }
                                _profile_data.SetCluster1Passive(new_cluster1_passive);
                            }
                            break;
                    }
                    // Set even when no zone colour differed, as long as the new value differed
                    // from the colour that was shown.
                    Dirty = true;

                    OnPropertyChanged("SelectedColor");
                }
            }
        }

        /// <summary>
        /// Only effect ids 1 and 10 show a colour picker. The setter maps these two to Fixed and
        /// Breathing, the effects that take a colour.
        /// </summary>
        public bool IsColorVisible
        {
            get
            {
                return _supported_lighting_effects_for_color.Contains(LightingEffectID);
            }
        }

        /// <summary>
        /// Uses the same zone priority as SelectedColor and returns 0 when no zone has an enabled
        /// effect. The setter compares with base.LightingEffectID, which populateFields copies from
        /// this getter.
        /// </summary>
        public int LightingEffectID
        {
            get
            {
                if (_profile_data.HasComponent(ComponentId.logo) &&
                    _profile_data.GetLogoLighting().effect_id != Feature8070.EFFECT_ID.DISABLED)
                {
                    return (byte)_profile_data.GetLogoLighting().effect_id;
                }
                else if (_profile_data.HasComponent(ComponentId.side) &&
                    _profile_data.GetSideLighting().effect_id != Feature8070.EFFECT_ID.DISABLED)
                {
                    return (byte)_profile_data.GetSideLighting().effect_id;
                }
                else if (_profile_data.HasComponent(ComponentId.cluster_0_active) &&
                    _profile_data.GetCluster0Active().effect_id != Feature8071.EFFECT_ID.DISABLED)
                {
                    return (byte)_profile_data.GetCluster0Active().effect_id;
                }
                else if (_profile_data.HasComponent(ComponentId.cluster_1_active) &&
                    _profile_data.GetCluster1Active().effect_id != Feature8071.EFFECT_ID.DISABLED)
                {
                    return (byte)_profile_data.GetCluster1Active().effect_id;
                }
                return 0;
            }
            set
            {
                if (value != base.LightingEffectID)
                {
                    base.LightingEffectID = value;

                    // The colour is read before SetLightingFlag and the effect writers overwrite
                    // the zones. Black falls back to _defaultColor, so switching from a colourless
                    // effect to Fixed or Breathing gives a visible colour.
                    var selected_color = SelectedColor;
                    System.Drawing.Color new_color = System.Drawing.Color.FromArgb(selected_color.R, selected_color.G, selected_color.B);
                    if (new_color == System.Drawing.Color.FromArgb(0, 0, 0))
                    {
                        new_color = _defaultColor;
                    }

                    // The flag is set before the effect data, for every id, including ids the
                    // switch does not support.
                    SetLightingFlag(value);

                    // Each supported id maps to one generic writer. An unknown id is only logged,
                    // but the base id, notifications and Dirty are still updated.
                    switch (value)
                    {
                        case 0: SetGenericEffectDisabled(); break;
                        case 1: SetGenericEffectFixed(new_color); break;
                        case 3: SetGenericEffectCycling(); break;
                        case 10: SetGenericEffectBreathing(new_color); break;
                        case 4: SetGenericEffectColorWave(); Console.Out.WriteLine(_profile_data.ToString()); break;
                        case 15: SetGenericEffectSnipePulse(); break;
                        case 16: SetGenericEffectNeuralWave(); break;
                        case 21: SetGenericEffectColorCyclingConfig(); break;
                        case 22: SetGenericEffectColorWaveConfig(); break;
                        case 24: SetGenericEffectSmoothStarBreathing(); break;
                        default: Console.WriteLine("Unsupported lighting effect {0}", value); break;
                    }

                    OnPropertyChanged("LightingEffectID");
                    OnPropertyChanged("SelectedColor");
                    OnPropertyChanged("IsColorVisible");

                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// Sets the lighting flags to 3 when the device's multi-cluster effect list contains an
        /// effect with this id, and to 0 otherwise. Profiles without a lighting_flag component, and
        /// devices without feature 0x8071, are left untouched.
        /// </summary>
        private void SetLightingFlag(int effectId)
        {
            if (!_profile_data.HasComponent(ComponentId.lighting_flag))
            {
                return;
            }

            // The feature check and the queries below wait synchronously on their tasks, so the
            // calling thread blocks until the device answers.
            if (!_hidppDevice.HasFeature(0x8071).Result)
            {
                return;
            }

            var feature_8071 = _hidppDevice.GetFeature<Feature8071>();

            bool hasEffect = false;

            Feature8071.DeviceInfo device_info = feature_8071.GetDeviceInfo().Result;

            for (int effect_index = 0; effect_index < device_info.multi_cluster_effect_count; effect_index++)
            {
                var info = feature_8071.GetEffectInfo(0xFF, effect_index).Result;

                if ((byte)info.effect_id == effectId)
                {
                    hasEffect = true;
                    break;
                }
            }

            if (hasEffect)
            {
                _profile_data.SetLightingFlags(3);
            }
            else
            {
                _profile_data.SetLightingFlags(0);
            }
        }

        /// <summary>
        /// All four cluster zones get black colours, period 0 and intensity 100. Logo and side
        /// zones are not written.
        /// </summary>
        private void SetGenericEffectSmoothStarBreathing()
        {
            Feature8071.EffectDataSmoothStarBreathing new_data = new Feature8071.EffectDataSmoothStarBreathing();
            new_data.first_choice_color = System.Drawing.Color.FromArgb(0, 0, 0);
            new_data.second_choice_color = System.Drawing.Color.FromArgb(0, 0, 0);
            new_data.period = 0;
            new_data.intensity = 100;
            _profile_data.SetCluster0Active(new_data);
            _profile_data.SetCluster1Active(new_data);
            _profile_data.SetCluster0Passive(new_data);
            _profile_data.SetCluster1Passive(new_data);
        }

        /// <summary>
        /// Active clusters get intensity 0 and passive clusters 50, with saturation 255, period
        /// GHUB_default and clockwise animation.
        /// </summary>
        private void SetGenericEffectColorWaveConfig()
        {
            Feature8071.EffectDataColorWaveConfigurable new_data = new Feature8071.EffectDataColorWaveConfigurable();
            new_data.saturation = 255;
            new_data.period = GHUB_default;
            new_data.intensity = 0;
            new_data.animation = Feature8071.EffectDataColorWaveConfigurable.ANIMATION.CLOCKWISE;
            _profile_data.SetCluster0Active(new_data);
            _profile_data.SetCluster1Active(new_data);
            new_data.intensity = 50;
            _profile_data.SetCluster0Passive(new_data);
            _profile_data.SetCluster1Passive(new_data);
        }

        /// <summary>
        /// Same intensity pattern as the configurable wave: active 0, passive 50, saturation 255
        /// and period GHUB_default.
        /// </summary>
        private void SetGenericEffectColorCyclingConfig()
        {
            Feature8071.EffectDataColorCycleConfigurable new_data = new Feature8071.EffectDataColorCycleConfigurable();
            new_data.saturation = 255;
            new_data.period = GHUB_default;
            new_data.intensity = 0;
            _profile_data.SetCluster0Active(new_data);
            _profile_data.SetCluster1Active(new_data);
            new_data.intensity = 50;
            _profile_data.SetCluster0Passive(new_data);
            _profile_data.SetCluster1Passive(new_data);
        }

        /// <summary>
        /// Period 0, with intensity 100 on the active clusters and 50 on the passive ones; logo and
        /// side zones are not written.
        /// </summary>
        private void SetGenericEffectSnipePulse()
        {
            Feature8071.EffectDataSnipePulseCyanPink new_data = new Feature8071.EffectDataSnipePulseCyanPink();
            new_data.period = 0;
            new_data.intensity = 100;
            _profile_data.SetCluster0Active(new_data);
            _profile_data.SetCluster1Active(new_data);
            new_data.intensity = 50;
            _profile_data.SetCluster0Passive(new_data);
            _profile_data.SetCluster1Passive(new_data);
        }

        /// <summary>
        /// Same pattern as the snipe pulse: period 0, active 100, passive 50.
        /// </summary>
        private void SetGenericEffectNeuralWave()
        {
            Feature8071.EffectDataNeuralWaveCyanPink new_data = new Feature8071.EffectDataNeuralWaveCyanPink();
            new_data.period = 0;
            new_data.intensity = 100;
            _profile_data.SetCluster0Active(new_data);
            _profile_data.SetCluster1Active(new_data);
            new_data.intensity = 50;
            _profile_data.SetCluster0Passive(new_data);
            _profile_data.SetCluster1Passive(new_data);
        }

        /// <summary>
        /// Logo and side zones get intensity 100, power-save zones 50, active clusters 100 and
        /// passive clusters 50. Every zone uses transparent black start and stop colours, period
        /// GHUB_default and clockwise animation.
        /// </summary>
        private void SetGenericEffectColorWave()
        {
            Feature8070.EffectDataColorWave new_8070_data = new Feature8070.EffectDataColorWave();
            new_8070_data.start_color = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            new_8070_data.stop_color = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            new_8070_data.period = GHUB_default;
            new_8070_data.animation = Feature8070.EffectDataColorWave.ANIMATION.CLOCKWISE;
            new_8070_data.intensity = 100;
            _profile_data.SetLogoLighting(new_8070_data);
            _profile_data.SetSideLighting(new_8070_data);

            Feature8071.EffectDataColorWave new_8071_data = new Feature8071.EffectDataColorWave();
            new_8071_data.start_color = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            new_8071_data.stop_color = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            new_8071_data.period = GHUB_default;
            new_8071_data.animation = Feature8071.EffectDataColorWave.ANIMATION.CLOCKWISE;
            new_8071_data.intensity = 50;
            _profile_data.SetLogoPowerSaveLighting(new_8071_data);
            _profile_data.SetSidePowerSaveLighting(new_8071_data);
            new_8071_data.intensity = 100;
            _profile_data.SetCluster0Active(new_8071_data);
            _profile_data.SetCluster1Active(new_8071_data);
            new_8071_data.intensity = 50;
            _profile_data.SetCluster0Passive(new_8071_data);
            _profile_data.SetCluster1Passive(new_8071_data);
        }

        /// <summary>
        /// Every zone gets the same colour. The dim set differs only by intensity 50, unlike Fixed,
        /// which halves the colour instead.
        /// </summary>
        private void SetGenericEffectBreathing(System.Drawing.Color previous_color)
        {
            Feature8070.EffectDataPulsingBreathingWaveform new_8070_data = new Feature8070.EffectDataPulsingBreathingWaveform();
            new_8070_data.color = previous_color;
            new_8070_data.intensity = 100;
            new_8070_data.period = GHUB_default;
            _profile_data.SetLogoLighting(new_8070_data);
            _profile_data.SetSideLighting(new_8070_data);

            Feature8071.EffectDataPulsingBreathingWaveform new_8071_data_DIM = new Feature8071.EffectDataPulsingBreathingWaveform();
            new_8071_data_DIM.color = previous_color;
            new_8071_data_DIM.intensity = 50;
            new_8071_data_DIM.period = GHUB_default;
            _profile_data.SetLogoPowerSaveLighting(new_8071_data_DIM);
            _profile_data.SetSidePowerSaveLighting(new_8071_data_DIM);
            Feature8071.EffectDataPulsingBreathingWaveform new_8071_data = new Feature8071.EffectDataPulsingBreathingWaveform();
            new_8071_data.color = previous_color;
            new_8071_data.intensity = 100;
            new_8071_data.period = GHUB_default;
            _profile_data.SetCluster0Active(new_8071_data);
            _profile_data.SetCluster1Active(new_8071_data);
            _profile_data.SetCluster0Passive(new_8071_data_DIM);
            _profile_data.SetCluster1Passive(new_8071_data_DIM);
        }

        /// <summary>
        /// Full-intensity cycling on logo, side and active clusters; intensity 50 on power-save and
        /// passive zones; period GHUB_default throughout.
        /// </summary>
        private void SetGenericEffectCycling()
        {
            Feature8070.EffectDataCycling new_8070_data = new Feature8070.EffectDataCycling();
            new_8070_data.intensity = 100;
            new_8070_data.period = GHUB_default;
            _profile_data.SetLogoLighting(new_8070_data);
            _profile_data.SetSideLighting(new_8070_data);

            Feature8071.EffectDataCycling new_8071_data_DIM = new Feature8071.EffectDataCycling();
            new_8071_data_DIM.intensity = 50;
            new_8071_data_DIM.period = GHUB_default;
            _profile_data.SetLogoPowerSaveLighting(new_8071_data_DIM);
            _profile_data.SetSidePowerSaveLighting(new_8071_data_DIM);
            Feature8071.EffectDataCycling new_8071_data = new Feature8071.EffectDataCycling();
            new_8071_data.intensity = 100;
            new_8071_data.period = GHUB_default;
            _profile_data.SetCluster0Active(new_8071_data);
            _profile_data.SetCluster1Active(new_8071_data);
            _profile_data.SetCluster0Passive(new_8071_data_DIM);
            _profile_data.SetCluster1Passive(new_8071_data_DIM);
        }

        /// <summary>
        /// Logo, side and active clusters get the colour itself, and the dim zones get each channel
        /// halved.
        /// </summary>
        private void SetGenericEffectFixed(System.Drawing.Color previous_color)
        {
            Feature8070.EffectDataFixed new_8070_data = new Feature8070.EffectDataFixed();
            new_8070_data.color = previous_color;
            new_8070_data.color_animation = Feature8070.EffectDataFixed.COLOR_ANIMATION.OFF;
            _profile_data.SetLogoLighting(new_8070_data);
            _profile_data.SetSideLighting(new_8070_data);

            Feature8071.EffectDataFixed new_8071_data_DIM = new Feature8071.EffectDataFixed();
            // For example, the default colour (0, 169, 224) becomes (0, 84, 112) on the power-save
            // and passive zones.
            new_8071_data_DIM.color = System.Drawing.Color.FromArgb(previous_color.R / 2, previous_color.G / 2, previous_color.B / 2);
            new_8071_data_DIM.color_animation = Feature8071.EffectDataFixed.COLOR_ANIMATION.OFF;
            _profile_data.SetLogoPowerSaveLighting(new_8071_data_DIM);
            _profile_data.SetSidePowerSaveLighting(new_8071_data_DIM);
            Feature8071.EffectDataFixed new_8071_data = new Feature8071.EffectDataFixed();
            new_8071_data.color = previous_color;
            new_8071_data.color_animation = Feature8071.EffectDataFixed.COLOR_ANIMATION.OFF;
            _profile_data.SetCluster0Active(new_8071_data);
            _profile_data.SetCluster1Active(new_8071_data);
            _profile_data.SetCluster0Passive(new_8071_data_DIM);
            _profile_data.SetCluster1Passive(new_8071_data_DIM);
        }

        /// <summary>
        /// Default-constructed effect data goes to every logo, side, power-save and cluster zone.
        /// </summary>
        private void SetGenericEffectDisabled()
        {
            Feature8070.EffectData new_8070_data = new Feature8070.EffectData();
            _profile_data.SetLogoLighting(new_8070_data);
            _profile_data.SetSideLighting(new_8070_data);

            Feature8071.EffectData new_8071_data = new Feature8071.EffectData();
            _profile_data.SetLogoPowerSaveLighting(new_8071_data);
            _profile_data.SetSidePowerSaveLighting(new_8071_data);
            _profile_data.SetCluster0Active(new_8071_data);
            _profile_data.SetCluster1Active(new_8071_data);
            _profile_data.SetCluster0Passive(new_8071_data);
            _profile_data.SetCluster1Passive(new_8071_data);
        }

        /// <summary>
        /// Either a slot from DPIs or a placeholder with Order -1 and value 0. It is set only by
        /// populateFields and Write.
        /// </summary>
        public DPI SavedDefaultDPI
        {
            get
            {
                return _savedDefaultDPI;
            }
            private set
            {
                _savedDefaultDPI = value;
            }
        }

        /// <summary>
        /// Set from the default slot's LOD in populateFields. It keeps its previous value, 0 at
        /// first, when that LOD byte is 0xFF.
        /// </summary>
        public int OOBDefaultLOD
        {
            get
            {
                return _oobDefaultLOD;
            }
            private set
            {
                _oobDefaultLOD = value;
            }
        }

        /// <summary>
        /// Writes the profile to its sector, then the directory. If this is the mouse's active
        /// profile, it reactivates the sector and restores the DPI level. It finishes by recording
        /// baselines, saving analog buttons and re-snapshotting. Only a ResponseError from the
        /// profile write is caught; other exceptions propagate before the snapshot, leaving Dirty
        /// set.
        /// </summary>
        public async Task Write()
        {
            try
            {
                await _f8100.WriteProfileData(_profile_directory_entry.Sector, _profile_data);
            }
            catch (ResponseError ex)
            {
                System.Console.WriteLine("Exception caught in profile write, {0}\nError code: {1}\nRequest: {2}\nResponse {3}", ex.Message, ex.ErrorCode, ex.Request, ex.Response);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(string.Format("Device raised an exception during profile write: {0}\nError code: {1}\nRequest: {2}\nResponse {3}", ex.Message, ex.ErrorCode, ex.Request, ex.Response), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                });
                // Unsaved, the profile stays modified so the save can be repeated.
                return;
            }

            // The directory is written only after the profile data succeeded, so an enabled flag
            // never points at data that failed to write.
            await _profile_directory_entry.Controller.Write();

            // The DPI level is preserved only for an HIDMouse that is not in host mode and whose
            // active profile has this ProfileID.
            HIDMouse mouseDevice = Device as HIDMouse;
            if (mouseDevice != null && !mouseDevice.IsInHostMode && mouseDevice.ActiveProfile != null && mouseDevice.ActiveProfile.ProfileID == ProfileID)
            {
                // backup current_dpi index before loading any profile
                int liveSlotOrder = mouseDevice.CurrentDPIIndex;

                bool profileActivated = false;
                try
                {
                    profileActivated = await mouseDevice.SetActiveProfile(Sector);
                }
                catch (ResponseError ex)
                {
                    System.Console.WriteLine("Exception caught setting active profile, {0}\nError code: {1}\nRequest: {2}\nResponse {3}", ex.Message, ex.ErrorCode, ex.Request, ex.Response);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(string.Format("Device raised an exception while activating the saved profile: {0}\nError code: {1}\nRequest: {2}\nResponse {3}", ex.Message, ex.ErrorCode, ex.Request, ex.Response), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    });
                }


                // restore current_dpi index after profile activation
                if (profileActivated)
                {
                    // CurrentDPIIndex is zero-based and SetCurrentDPI takes an Order, hence the
                    // plus one. Index 2 restores Order 3. It is skipped when activation failed or
                    // returned false.
                    await mouseDevice.SetCurrentDPI(liveSlotOrder + 1);
                }
            }

            // The current values become the saved ones, which OnActiveDPIChange uses when deciding
            // whether a slot can show as selected.
            foreach (var dpi in DPIs)
            {
                dpi.SavedValue = dpi.Value;
                dpi.SavedYValue = dpi.YValue;
                dpi.SavedLODValue = dpi.LODValue;
                if (dpi.IsDefault)
                {
                    SavedDefaultDPI = dpi;
                }
                
            }

            // Each button's current settings become its saved state; nothing happens without
            // Feature1B0C.
            _analog_buttons?.AnalogButtonsCollection.ToList().ForEach(button => button.Save());

            // update the original data object, since we are not going to be data modified anymore
            _original_profile_data = _profile_data.Clone();
            // Reached only after the profile data was written. The directory write and
            // reactivation above can still throw before this line.
            Dirty = false;
        }

        /// <summary>
        /// A fresh clone is used, so the snapshot itself is never edited and can serve later
        /// resets.
        /// </summary>
        public void Reset()
        {
            _profile_data = _original_profile_data.Clone();

            Application.Current.Dispatcher.Invoke(() =>
            {
                populateFields();
            },
            DispatcherPriority.Render, _cancellation_token_source.Token);

            // populateFields already ends with Dirty false; this covers a dispatcher call
            // cancelled through the token.
            Dirty = false;
        }

        /// <summary>
        /// Rereads the profile from its sector and repopulates. Skipped while Dirty, so unsaved
        /// edits are never overwritten by device data.
        /// </summary>
        public void Refresh()
        {
            if (Dirty)
            {
                return;
            }

            OnboardProfile profile = null;

            try
            {
                // A synchronous read. Any failure, not only ResponseError, is logged and leaves
                // the current data in place.
                profile = _f8100.GetProfile(Sector);
            }
            catch(Exception ex)
            {
                System.Console.WriteLine("Could not refresh profile at sector {0}: {1}", Sector, ex.Message);
                return;
            }

            if (profile == null)
                return;

            _profile_data = profile;
            _original_profile_data = profile.Clone();

            Application.Current.Dispatcher.Invoke(() =>
            {
                populateFields();
            },
            DispatcherPriority.Render, _cancellation_token_source.Token);
        }

        /// <summary>
        /// Replaces this profile with a stored out-of-box profile, writes it to this sector and
        /// repopulates. It throws when the device reports no out-of-box profiles.
        /// </summary>
        public async Task LoadOOBProfile()
        {
            Feature8100.OnboardProfilesInfo info = await _f8100.GetOnboardProfilesInfo();

            // If a mouse doesn't have any OOB profiles, we're in trouble!
            if (info.profile_count_oob < 1)
            {
                throw new Exception("Device does not have any stored OOB profiles");
            }

            // Use the same sector as the current profile, or the first OOB if this somehow specifies a non-existent one
            int sector = _profile_directory_entry.Sector;
            // For example, with three out-of-box profiles, sector 2 uses out-of-box profile 2,
            // while sector 5 falls back to 1.
            int oob_sector = info.profile_count_oob >= sector ? sector : 1;

            OnboardProfile temp_data = _f8100.GetProfile(oob_sector + 256); //0x8100 for OOB profile is always 256 higher than the G HUB sector list

            HIDMouse.MigrateArtanisProfileToV10(temp_data, info);

            _original_profile_data.GetDpiDefaultResolution();
            temp_data.GetDpiDefaultResolution();

            // Data and snapshot are replaced before the write, so after a failed write the editor
            // still shows the loaded out-of-box data as unmodified.
            _profile_data = temp_data;
            _original_profile_data = temp_data.Clone();

            try
            {
                await _f8100.WriteProfileData(sector, _profile_data);
            }
            catch (ResponseError ex)
            {
                System.Console.WriteLine("Exception caught in profile write, {0}\nError code: {1}\nRequest: {2}\nResponse {3}", ex.Message, ex.ErrorCode, ex.Request, ex.Response);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(string.Format("Device raised an exception during profile write: {0}\nError code: {1}\nRequest: {2}\nResponse {3}", ex.Message, ex.ErrorCode, ex.Request, ex.Response), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                });
            }
            
            // Runs even when the profile write above failed.
            await _profile_directory_entry.Controller.Write();
            
            Application.Current.Dispatcher.Invoke(() =>
            {
                populateFields();
                Dirty = false;
                // Raised directly because the Dirty setter raises nothing when Dirty was already
                // false, and subscribers are still told the profile is unmodified.
                OnModifiedStateChanged?.Invoke(this, new OnModifiedStateChangedEventArgs { IsModified = false });
            },
            DispatcherPriority.Render, _cancellation_token_source.Token);
            
        }

        /// <summary>
        /// ProfileID 0 shows an empty name. A blank or whitespace-only stored name, or the exact
        /// text PROFILE_NAME_DEFAULT, shows the numbered resource label. Any other name is returned
        /// untrimmed.
        /// </summary>
        private string GetProfileDisplayName()
        {
            if (ProfileID == 0)
            {
                return "";
            }

            bool hasDefaultName = _profile_data.GetProfileName().Trim() == "" || _profile_data.GetProfileName() == "PROFILE_NAME_DEFAULT";
            if (hasDefaultName)
            {
                return String.Format(Resources.Profile_Label, ProfileID);
            }
            else
            {
                return _profile_data.GetProfileName();
            }
        }

        /// <summary>
        /// Carries the new Dirty state to OnModifiedStateChanged subscribers.
        /// </summary>
        public class OnModifiedStateChangedEventArgs : EventArgs
        {
            public bool IsModified { get; set; }
        }


        /// <summary>
        /// The effect ids whose colour IsColorVisible reports as editable.
        /// </summary>
        private static List<int> _supported_lighting_effects_for_color = new List<int>
        {
            1,
            10
        };

        /// <summary>
        /// Used when switching effect while the shown colour is black.
        /// </summary>
        private static System.Drawing.Color _defaultColor = 
            System.Drawing.Color.FromArgb(0, 169, 224);

        /// <summary>
        /// A rule applies to every device when Exemptions is null, and to every device whose
        /// product id is not listed there.
        /// </summary>
        private bool IsBlacklistItemApplicable(HIDActionBlacklistItem item)
        {
            return item.Exemptions == null || item.Exemptions.Where(product_id => product_id == _hidppDevice.ProductId).Count() == 0;
        }

        /// <summary>
        /// Copies byte i to button i in collection order, which is the bit order used in
        /// CreateAnalogButtonsCollection. A shorter array is ignored and extra bytes are dropped.
        /// </summary>
        private void OnActuationLevelsBroadcast(byte[] actuation_levels)
        {
            if (actuation_levels.Length < _analog_buttons.AnalogButtonsCollection.Count)
                return;

            for (int i = 0; i < _analog_buttons.AnalogButtonsCollection.Count; i++)
            {
                _analog_buttons.AnalogButtonsCollection[i].KeyTravel = actuation_levels[i];
            }
        }
        /// <summary>
        /// Each set bit of the 32-bit capability field becomes one button. For example, a bitfield
        /// of 10 sets bits 1 and 3, giving buttons with ButtonId 2 and 4 and analog indexes 0 and
        /// 1.
        /// </summary>
        private ObservableCollection<AnalogButton> CreateAnalogButtonsCollection(Feature1B0C.Capabilities native_capabilities)
        {
            var result = new ObservableCollection<AnalogButton>();

            // BitArray considers 0th bit to be LSB, so this enumeration should be ok as is
            BitArray bits = new BitArray(new int[] { native_capabilities.analog_buttons_bitfield });
            for (int bit_index = 0; bit_index < bits.Count; bit_index++)
            {
                ulong analog_button_index;

                if (bits[bit_index])
                {
                    // The analog index counts only set bits, so it stays dense even when the
                    // bitfield has gaps.
                    analog_button_index = (ulong)result.Count;

                    AnalogButton analog_button = CreateAnalogButton(bit_index, analog_button_index, native_capabilities);
                    result.Add(analog_button);

                    // Listening for change events for actual data collection and write flagging (Should be adequate and slightly more efficient than iteratively checking)
                    analog_button.PropertyChanged += (object sender, PropertyChangedEventArgs e) =>
                    {
                        // The lambda captures this button's analog index, so every change writes
                        // to the matching profile entry.
                        OnAnalogButtonPropertyChanged(sender, e, analog_button_index);
                    };
                }
            }

            return result;
        }

        /// <summary>
        /// Clamps are bound to the device capabilities. Actuation point and rapid-trigger
        /// sensitivity range from 1 to their resolution, and haptic level ranges from 0.
        /// </summary>
        private AnalogButton CreateAnalogButton(int general_button_index, ulong analog_button_index, Feature1B0C.Capabilities native_capabilities)
        {
            // The initial values are set in the object initializer, before the caller attaches the
            // change handler, so creating a button writes nothing back.
            return new AnalogButton
            {
                ButtonId = (uint)(general_button_index + 1), // index to OS button id mapping

                ClampActuationPoint = (val) =>
                {
                    return MathHelpers.Clamp(val, 1, native_capabilities.analog_button_level_resolution);
                },

                ClampRapidTriggerSensitivity = (val) =>
                {
                    return MathHelpers.Clamp(val, 1, native_capabilities.rt_sensitivity_resolution);
                },

                ClampHapticLevel = (val) =>
                {
                    return MathHelpers.Clamp(val, 0, native_capabilities.haptics_resolution);
                },

                ActuationPoint = _profile_data.GetActuationPoint(analog_button_index),
                RapidTriggerSensitivity = _profile_data.GetRapidTriggerSensitivity(analog_button_index),
                IsRapidTriggerEnabled = _profile_data.GetRapidTriggerEnable(analog_button_index),
                HapticLevel = _profile_data.GetHapticLevel(analog_button_index)
            };
        }

        /// <summary>
        /// Appends one item for each rate in the fixed 125 to 8000 table that the set contains, in
        /// ascending order. It never clears the target, so callers clear it first. A null set adds
        /// nothing.
        /// </summary>
        private void PopulateExtendedReportRates(ReportRates supportedRates, ObservableCollection<HIDReportRateExtItem> reportRateItems)
        {
            var reportRates = new List<KeyValuePair<ReportRateExtended, int>>
            {
                new KeyValuePair<ReportRateExtended, int>(ReportRateExtended.REPORT_RATE_USB_8MS, 125),
                new KeyValuePair<ReportRateExtended, int>(ReportRateExtended.REPORT_RATE_USB_4MS, 250),
                new KeyValuePair<ReportRateExtended, int>(ReportRateExtended.REPORT_RATE_USB_2MS, 500),
                new KeyValuePair<ReportRateExtended, int>(ReportRateExtended.REPORT_RATE_USB_1MS, 1000),
                new KeyValuePair<ReportRateExtended, int>(ReportRateExtended.REPORT_RATE_USB_X2, 2000),
                new KeyValuePair<ReportRateExtended, int>(ReportRateExtended.REPORT_RATE_USB_X4, 4000),
                new KeyValuePair<ReportRateExtended, int>(ReportRateExtended.REPORT_RATE_USB_X8, 8000),
            };

            if (supportedRates == null)
            {
                return;
            }

            foreach (var reportRate in reportRates)
            {
                if (supportedRates.hasReportRate(reportRate.Key))
                {
                    reportRateItems.Add(new HIDReportRateExtItem(
                        this,
                        string.Format(Resources.Herz_Value, reportRate.Value),
                        reportRate.Key));
                }
            }
        }


        /// <summary>
        /// Any other property change writes all four of the button's settings into the profile and
        /// sets Dirty. Values are cast to byte, within the ranges the clamps set.
        /// </summary>
        private void OnAnalogButtonPropertyChanged(object sender, PropertyChangedEventArgs e, ulong analog_button_index)
        {
            var button = sender as AnalogButton;

            // KeyTravel comes from the live actuation broadcast, and the saved values from the
            // profile itself; neither is written or marks the profile dirty.
            if (e.PropertyName == "KeyTravel" || e.PropertyName.StartsWith("Saved"))
                return;

            _profile_data.SetActuationPoint((byte)button.ActuationPoint, analog_button_index);
            _profile_data.SetHapticLevel((byte)button.HapticLevel, analog_button_index);
            _profile_data.SetRapidTriggerSensitivity((byte)button.RapidTriggerSensitivity, analog_button_index);
            _profile_data.SetRapidTriggerEnable(button.IsRapidTriggerEnabled, analog_button_index);
            Dirty = true;
        }

        /// <summary>
        /// Re-raises with the assignment as sender, so listeners can tell which row changed.
        /// </summary>
        private void onAssignmentActionListChanged(object sender, Controllers.Assignment.AssignmentActionListChangedEventArgs e)
        {
            AssignmentActionListChanged?.Invoke(sender, e);
        }
    }
}
