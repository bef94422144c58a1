/*
 * Connects to a mouse that supports onboard profiles, loads each profile from the device, and
 * keeps the active profile, active DPI level, host or onboard mode, battery state, lighting
 * options and live key travel monitoring current. InitAsync is the entry point and must run after
 * construction: it reads the profile info and directory, builds one HIDProfile per directory entry
 * in parallel, publishes them in directory order on the ObservableObject dispatcher, settles the
 * mode, then starts polling and monitoring before raising Loaded. Two dispatcher timers carry on
 * afterwards: one re-reads the device mode every 3 seconds, the other re-arms key travel
 * monitoring. Whenever IsInHostMode changes, RefreshActiveState runs in the background; it maps
 * the device's active sector to ActiveProfile through getProfileForSector and pushes the active
 * resolution into that profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using OnboardMemoryManager.Controllers;
using OnboardMemoryManager.Helpers;
using logi.hidppio;
using logi.hidppio.onboard_profiles;
using Calbelia.ComponentModel;
using static logi.hidppio.Feature8100;
using ObservableObject = Calbelia.ComponentModel.ObservableObject;

namespace OnboardMemoryManager.Models
{
    /// <summary>
    /// Keeps the raw HidppDevice in its own field; most device calls go through its Feature8100
    /// instance.
    /// </summary>
    public class HIDMouse : HIDDevice
    {
        /// <summary>
        /// Carries a profile's IsModified flag when it is forwarded from
        /// HIDProfile.OnModifiedStateChanged through OnProfileModifiedStateChanged.
        /// </summary>
        public class OnProfileModifiedStateChangedEventArgs : EventArgs
        {
            public bool IsModified { get; set; }
        }

        /// <summary>
        /// Interval of the host mode poll timer, 3 seconds, so a mode switch made on the device
        /// shows up within about that long.
        /// </summary>
        private static readonly TimeSpan HostModePollDelay = new TimeSpan(0, 0, 0, 3);

        private readonly HidppDevice hidppDevice;

        //***********************Controllers***********************************//
        protected Battery _batteryController;
        protected Lighting _lightingController;

        //*********************************************************************//
        private Controllers.ProfileDirectory _profileDirectory;  
        /// <summary>
        /// Cached by GetOnboardProfilesInfo once a non-null value has been read.
        /// </summary>
        private Feature8100.OnboardProfilesInfo _onboard_profiles_info;
        private DispatcherTimer _host_mode_poll_timer;
        public event EventHandler<OnProfileModifiedStateChangedEventArgs> OnProfileModifiedStateChanged;

        /// <summary>
        /// Passed to SetMonitoringMode as its timeout in seconds; the refresher interval is derived
        /// from it.
        /// </summary>
        private const byte _monitoring_timeout_seconds = 60;
        private const byte _framerate_limit = 60;
        /// <summary>
        /// Re-arms monitoring before the device-side timeout expires; created only when an
        /// Application exists.
        /// </summary>
        private DispatcherTimer _analog_buttons_monitoring_refresher;

        private bool _isLoaded = false;
        public event EventHandler Loaded;

        /// <summary>
        /// When Application.Current is null, both timers stay null and the ConnectionChanged
        /// handler is never attached.
        /// </summary>
        public HIDMouse(HidppDevice hidppDevice, CancellationTokenSource cancellation_token_origin = null)
            : base(hidppDevice, cancellation_token_origin)
        {
            this.hidppDevice = hidppDevice;

            // getDeviceName is wrapped here, and GetDeviceName returns this task's Get() result.
            _device_name_task = new TaskSingleShot<string>(getDeviceName, DeviceName);

            var application = Application.Current;
            if (application == null)
            {
                return;
            }
            _host_mode_poll_timer = new DispatcherTimer(DispatcherPriority.Normal, application.Dispatcher);
            _host_mode_poll_timer.Tick += onHostModePollTick;
            _host_mode_poll_timer.Interval = HostModePollDelay;

            _analog_buttons_monitoring_refresher = new DispatcherTimer(DispatcherPriority.Normal, application.Dispatcher);
            // 60 - 6 = 54 seconds, so each re-arm lands six seconds before the 60-second
            // monitoring timeout passed to the device would run out.
            _analog_buttons_monitoring_refresher.Interval = TimeSpan.FromSeconds(_monitoring_timeout_seconds - 6);
            _analog_buttons_monitoring_refresher.Tick += onAnalogButtonsMonitoringTick;

            // Only used to stop the monitoring refresher when the device disconnects.
            ConnectionChanged += OnConnectionChanged;
        }

        public override async Task InitAsync()
        {
            await base.InitAsync();

            // Starts as true; any profile load that throws NotSupportedException flips it to
            // false, and that makes InitAsync stop before publishing profiles.
            IsFormatSupported = true;

            Feature8100.OnboardProfilesInfo onboard_profiles_info = await GetOnboardProfilesInfo();

            // Without profile info, InitAsync returns early, so IsLoaded stays false and Loaded is
            // never raised.
            if (onboard_profiles_info == null)
            {
                return;
            }

            _profileDirectory = new Controllers.ProfileDirectory(this);

            // Factory profiles exist when the reported count is above zero; the fallback path
            // below depends on this flag.
            _has_oob_profiles = (onboard_profiles_info.profile_count_oob > 0);

            // Profiles is cleared on the ObservableObject dispatcher before any task adds to it,
            // so a repeated init does not keep stale entries.
            await ObservableObject.Dispatcher.InvokeAsync(() => Profiles.Clear(), DispatcherPriority.Normal, CancellationTokenSrc.Token);

            List<Task<HIDProfile>> profileTasks = new List<Task<HIDProfile>>();
            // Each directory entry gets its own background task; the tasks run concurrently and
            // are only collected in directory order later.
            foreach (OnboardProfileDirectoryEntry profileDirectoryEntry in _profileDirectory.Entries)
            {
                Task<HIDProfile> t = Task.Run(async () =>
                {
                    OnboardProfile onboardProfile = null;
                    int sector = profileDirectoryEntry.Sector;
                    try
                    {
                        // Reads a stored profile only for non-virtual entries whose sector lies in
                        // 1 to sector_count - 1; any other entry leaves onboardProfile null and
                        // drops to the fallback.
                        if (!profileDirectoryEntry.Virtual && sector > 0 && sector < onboard_profiles_info.sector_count)
                        {
                            onboardProfile = this.GetOnboardProfile(profileDirectoryEntry.Sector);
                            // Sets the extended report rates on onboardProfile in place and may
                            // write it back to the sector, so the HIDProfile built below sees the
                            // migrated rates.
                            await this.MigrateAndPersistArtanisProfile(onboardProfile, sector, onboard_profiles_info);
                        }
                    }
                    catch (NotSupportedException)
                    {
                        // An unsupported profile format makes this task return null instead of a
                        // profile and marks the whole device unsupported.
                        IsFormatSupported = false;
                        return null;
                    }
                    catch (Exception e)
                    {
                        // A failed checksum is swallowed and leaves onboardProfile null, so the
                        // entry falls back to a factory or default profile; any other exception
                        // faults this task and, through Task.WhenAll, InitAsync.
                        if (!e.Message.Contains("CRC Checksum Failed"))
                        {
                            throw e;
                        }
                    }
                    if (onboardProfile == null)
                    {
                        if (_has_oob_profiles)
                        {
                            try
                            {
                                // Uses the factory profile with the same number when one exists,
                                // otherwise the first. Example: with 3 factory profiles, sector 2
                                // reads factory profile 2 and sector 5 reads factory profile 1;
                                // the number is then offset by 0x100 for GetProfile.
                                int sector_oob = onboard_profiles_info.profile_count_oob >= sector ? sector : 1;
                                onboardProfile = this.GetOnboardProfile(sector_oob + 0x100);
                            }
                            catch (NotSupportedException)
                            {
                                IsFormatSupported = false;
                                return null;
                            }
                        }
                        else
                        {
                            try
                            {
                                // Without factory profiles, the device's default profile stands in
                                // for the missing one.
                                Feature8100 f8100_oob = hidppDevice.GetFeature<Feature8100>();
                                onboardProfile = f8100_oob.GetDefaultProfile();
                            }
                            catch (NotSupportedException)
                            {
                                IsFormatSupported = false;
                                return null;
                            }
                        }
                    }
                    HIDProfile profile = new HIDProfile(this, profileDirectoryEntry, onboardProfile);
                    // Re-raises each profile's modified state as this mouse's event, so listeners
                    // subscribe once per device and not once per profile.
                    profile.OnModifiedStateChanged += (o, a) => OnProfileModifiedStateChanged?.Invoke(this, new OnProfileModifiedStateChangedEventArgs { IsModified = a.IsModified });
                    await profile.InitAsync();
                    return profile;
                }, CancellationTokenSrc.Token);

                profileTasks.Add(t);
            }

            // Wait blocks until the battery controller exists and its handler is attached, which
            // happens before the profile tasks are awaited.
            Task.Factory.StartNew(() =>
            {
                _batteryController                  = new Battery(this);
                // Copies each battery report into the device's battery properties.
                _batteryController.OnBatteryStatus += (o, a) =>
                {
                    Console.WriteLine("Battery Status Received");
                    Console.WriteLine("Level: {0}", a.Level.ToString());
                    Console.WriteLine("State: {0}", a.State.ToString());
                    Console.WriteLine("Percent: {0}", a.Percent.ToString());
                    BatteryLevel        = a.Level;
                    ChargeState         = a.State;
                    Percent             = a.Percent;
                    IsBatteryRemoved    = a.IsBatteryRemoved;
                };

            }, CancellationTokenSrc.Token).Wait(CancellationTokenSrc.Token);

            // Every profile task must finish before the format check below, because any one of
            // them may clear IsFormatSupported.
            await Task.WhenAll(profileTasks);

            // On an unsupported format, the device is still marked loaded and Loaded is raised,
            // but no profiles are published and no timers or monitoring start.
            if (!IsFormatSupported)
            {
                IsLoaded = true;
                Loaded?.Invoke(this, EventArgs.Empty);
                return;
            }

            await Task.Factory.StartNew(() =>
            {
                // Ordering by directory Index restores the device's profile order after the
                // parallel loads; OrderBy is lazy, so the sort happens when the dispatcher
                // callback enumerates it.
                var sortedTasks = profileTasks.OrderBy(profileTask => profileTask.Result.OnboardProfileDirectoryEntry.Index);
                ObservableObject.Dispatcher.Invoke(() =>
                {
                    foreach (var profileTask in sortedTasks)
                    {
                        // Tasks that returned null, because of an unsupported format, are skipped.
                        if (profileTask.Result != null)
                            Profiles.Add(profileTask.Result);
                    }
                }, DispatcherPriority.Normal, CancellationTokenSrc.Token);
            }, CancellationTokenSrc.Token);

            await Task.Factory.StartNew(async () =>
            {
                Feature8100 f8100 = hidppDevice.GetFeature<Feature8100>();
                
                var hostOverride = await f8100.IsHostModeOverrideEnabled();
                
                // When Feature00C3 is present, the mode is neither read nor changed; a direct
                // connection only forces IsInHostMode to false.
                HIDDeviceFeature f00C3 = hidppDevice.GetFeature<Feature00C3>();
                if (f00C3 != null)
                {
                    bool isDirectlyConnected = await ((Feature00C3)f00C3).IsDeviceDirectlyConnected();
                    if(isDirectlyConnected)
                        IsInHostMode = false;
                }
                else
                {
                    // Without Feature00C3, the device's current mode decides IsInHostMode, and a
                    // device found in onboard mode is switched to host mode.
                    ONBOARD_MODE currentMode = await f8100.GetOnboardMode();

                    IsInHostMode = currentMode == ONBOARD_MODE.HOST;

                    if (currentMode == ONBOARD_MODE.ONBOARD)
                    {
                        await EnableHostMode();
                    }
                }
                    
            }, CancellationTokenSrc.Token);

            // Polling starts only after the initial mode handling above has been started.
            _host_mode_poll_timer.Start();

            (await Task.Factory.StartNew(async () =>
            {
                // The outer task returns the lighting Init task, and the Wait on it blocks until
                // LightingOptions is set.
                _lightingController = new Lighting(this);
                await _lightingController.Init();
                LightingOptions = _lightingController.Options;
            }, CancellationTokenSrc.Token)).Wait(CancellationTokenSrc.Token);

            // Live key travel is only broadcast while monitoring is on; the refresher re-arms it.
            Feature1B0C f1B0C = hidppDevice.GetFeature<Feature1B0C>();
            // Devices without Feature1B0C get no monitoring, and the refresher is not started for
            // them.
            if (f1B0C != null)
            {
                await f1B0C.SetMonitoringMode(true, _monitoring_timeout_seconds, _framerate_limit);
                _analog_buttons_monitoring_refresher.Start();
            }

            // Sets the initial ActiveProfile and DPI selection from the device now that Profiles
            // is filled.
            await RefreshActiveState();

            // Marks the device loaded only after every step above.
            IsLoaded = true;
            Loaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops both timers so no ticks reach the device after disposal, then disposes and removes
        /// every profile.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _host_mode_poll_timer?.Stop();

                if (_analog_buttons_monitoring_refresher?.IsEnabled == true)
                {
                    _analog_buttons_monitoring_refresher.Stop();
                }

                foreach (var profile in Profiles)
                {
                    profile.Dispose();
                }
                Profiles.Clear();
            }
        }

        /// <summary>
        /// Marks the underlying device as disconnecting.
        /// </summary>
        public async Task PrepareForDisconnect()
        {
            hidppDevice.SetDisconnecting(true);
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsLoaded
        {
            get => _isLoaded;
            set
            {
                if (value != _isLoaded)
                {
                    _isLoaded = value;
                    OnPropertyChanged(nameof(IsLoaded));
                }
            }
        }

        private int _currentDPIIndex;

        /// <summary>
        /// The getter does not read _currentDPIIndex; it returns the Order of the first enabled and
        /// selected DPI in the active HID profile.
        /// </summary>
        public int CurrentDPIIndex
        {
            get
            {
                var hidProfile = ActiveProfile as HIDProfile;
                if (hidProfile != null)
                {
                    foreach(var dpi in hidProfile.DPIs)
                    {
                        if (dpi.Enabled && dpi.Selected)
                        {
                            return dpi.Order;
                        }
                    }
                }
                // -1 when there is no active HID profile or no enabled DPI is selected.
                return -1;
            }
            // Only stores the backing field and raises PropertyChanged, so bindings re-read the
            // derived getter.
            private set
            {
                if (_currentDPIIndex != value)
                {
                    _currentDPIIndex = value;
                    Console.WriteLine("Current DPI is {0}", _currentDPIIndex);
                    OnPropertyChanged(nameof(CurrentDPIIndex));
                }
            }
        }

        /// <summary>
        /// Returns false without any device write when the sector has no profile, when the device
        /// is not in onboard mode, or when the target profile is disabled.
        /// </summary>
        public async Task<bool> SetActiveProfile(int sector)
        {
            // sector must be a profile sector, not a directory index.
            var target = getProfileForSector(sector) as HIDProfile;
            if (target == null)
            {
                Console.WriteLine(
                    "SetActiveProfile: no profile for sector 0x{0:X4}; expects a profile sector, not a directory index.",
                    sector);
                return false;
            }
            Feature8100 f8100 = hidppDevice.GetFeature<Feature8100>();
            ONBOARD_MODE onboard_mode = await f8100.GetOnboardMode();
            if (onboard_mode != ONBOARD_MODE.ONBOARD)
            {
                // A non-onboard mode means the host owns the device; setting the flag also
                // triggers a background RefreshActiveState.
                IsInHostMode = true;
                return false;
            }
            IsInHostMode = false;
            if (!target.Enabled)
            {
                return false;
            }
            // The device is switched first and the local ActiveProfile follows, so the view
            // changes only after the write succeeds.
            await f8100.SetActiveProfile(sector);
            onProfileActivated(sector);
            return true;
        }

        /// <summary>
        /// dpi_level is 1-based while the device resolution index and DPI Order are 0-based.
        /// </summary>
        public async Task SetCurrentDPI(int dpi_level)
        {
            // Levels below 1 have no 0-based index and are ignored.
            if (dpi_level < 1)
            {
                return;
            }

            Feature8100 f8100 = hidppDevice.GetFeature<Feature8100>();
            await f8100.SetActiveProfileResolution(dpi_level - 1);
            var hidProfile = ActiveProfile as HIDProfile;
            if (hidProfile != null)
            {
                foreach (var dpi in hidProfile.DPIs)
                {
                    // Example: dpi_level 3 sends index 2, selects the DPI with Order 2 and
                    // deselects every other DPI.
                    dpi.Selected = dpi.Order == (dpi_level - 1);
                }
            }
        }

        private List<Feature8100.OnboardProfileDirectoryEntry> _device_profiles_directory;
        /// <summary>
        /// Compared by reference, so only assigning a different list raises PropertyChanged.
        /// </summary>
        public List<Feature8100.OnboardProfileDirectoryEntry> DeviceProfilesDirectory
        {
            get => _device_profiles_directory;
            set
            {
                if (value != _device_profiles_directory)
                {
                    _device_profiles_directory = value;
                    OnPropertyChanged(nameof(DeviceProfilesDirectory));
                }
            }
        }

        public Feature8100.OnboardProfilesInfo OnboardProfilesInfo
        {
            get => _onboard_profiles_info;
            set
            {
                if (value != _onboard_profiles_info)
                {
                    _onboard_profiles_info = value;
                    OnPropertyChanged(nameof(OnboardProfilesInfo));
                }
            }
        }

        /// <summary>
        /// -1 means no sensor is selected.
        /// </summary>
        private int _sensor_index = -1;
        private int _sensor_count;
        private bool _has_oob_profiles = false;

        public int SensorIndex
        {
            get { return _sensor_index; }
        }

        public int SensorCount
        {
            get { return _sensor_count; }
        }

        /// <summary>
        /// A valid index lies in 0 to SensorCount - 1, so the default of -1 is invalid.
        /// </summary>
        private bool SensorIndexValid()
        {
            return SensorIndex >= 0 && SensorIndex < SensorCount;
        }

        public bool HasOOBProfiles
        {
            get { return _has_oob_profiles; }
        }

        public Lighting LightingController => _lightingController;

        private TaskSingleShot<string> _device_name_task;
        
        /// <summary>
        /// A known product ID overrides the reported name; the base device name is used only when
        /// no override matched.
        /// </summary>
        private async Task<string> getDeviceName()
        {
            if(DeviceName == "")
            {
                long pid = await GetProductID();
                // A product ID of 0 skips the override lookup entirely.
                if(pid != 0)
                {
                    long extmodelid = await GetExtendedModelID();
                    string name_override = GetDeviceNameOverride(pid, extmodelid);
                    // An empty result from GetDeviceNameOverride means no override.
                    if (name_override != "")
                    {
                        DeviceName = name_override;
                    }
                }
            }
            if (DeviceName == "")
            {
                DeviceName = await base.GetDeviceName();
            }
            return DeviceName;
        }

        public override Task<string> GetDeviceName()
        {
            // Throws before consulting the name task, so a disconnected device never starts a name
            // query.
            if(!hidppDevice.IsConnected)
            {
                throw new Exception("Device not connected");
            }

            return _device_name_task.Get();
        }

        /// <summary>
        /// Returns the cached info when present; a null read is not cached, so the next call asks
        /// the device again.
        /// </summary>
        private async Task<Feature8100.OnboardProfilesInfo> GetOnboardProfilesInfo()
        {
            if (OnboardProfilesInfo == null)
            {
                OnboardProfilesInfo = await hidppDevice.GetFeature<Feature8100>().GetOnboardProfilesInfo();
            }
            return OnboardProfilesInfo;
        }

        /// <summary>
        /// index is passed straight to Feature8100.GetProfile, so both directory sectors and offset
        /// factory numbers arrive here.
        /// </summary>
        public OnboardProfile GetOnboardProfile(int index)
        {
            return hidppDevice.GetFeature<Feature8100>().GetProfile(index);
        }

        /// <summary>
        /// Maps the four legacy report rates to their extended equivalents.
        /// </summary>
        private static ReportRateExtended ConvertV5RateToV10(ReportRate v5Rate)
        {
            switch (v5Rate)
            {
                case ReportRate.REPORT_RATE_125:  return ReportRateExtended.REPORT_RATE_EXT_125;
                case ReportRate.REPORT_RATE_250:  return ReportRateExtended.REPORT_RATE_EXT_250;
                case ReportRate.REPORT_RATE_500:  return ReportRateExtended.REPORT_RATE_EXT_500;
                case ReportRate.REPORT_RATE_1000: return ReportRateExtended.REPORT_RATE_EXT_1000;
                // Any other legacy value is treated as 1000.
                default:              return ReportRateExtended.REPORT_RATE_EXT_1000;
            }
        }

        /// <summary>
        /// An old-format (v5) profile holds only the legacy report rate, and its extended rates
        /// still read as the 1000 default; it gets the converted legacy rate as its wired and
        /// wireless rate. Extended rates that already equal the converted rate are migrated; other
        /// extended rates are inconsistent with the legacy one and stay. No profile: not applicable.
        /// </summary>
        public static ArtanisMigrationResult MigrateArtanisProfileToV10(OnboardProfile profile, Feature8100.OnboardProfilesInfo info)
        {
            if (profile == null)
            {
                return ArtanisMigrationResult.NotApplicable;
            }

            // Example: a legacy rate of 500 converts to the extended 500, which is then compared
            // with both stored extended rates.
            ReportRateExtended v10Rate = ConvertV5RateToV10(profile.GetReportRate());
            ReportRateExtended wired = profile.GetReportRateWired();
            ReportRateExtended wireless = profile.GetReportRateWireless();
            // This check runs before the default check, so a legacy 1000 profile whose extended
            // rates read 1000 is reported as already migrated and not rewritten.
            if (wired == v10Rate && wireless == v10Rate)
            {
                return ArtanisMigrationResult.AlreadyMigrated;
            }
            // Example: legacy 500 with wired 250 and wireless 1000 is inconsistent and left as it
            // is.
            if (wired != ReportRateExtended.REPORT_RATE_EXT_1000 || wireless != ReportRateExtended.REPORT_RATE_EXT_1000)
            {
                return ArtanisMigrationResult.Inconsistent;
            }

            // Example: legacy 500 with both extended rates at 1000 gets both set to 500.
            profile.SetReportRateWired(v10Rate);
            profile.SetReportRateWireless(v10Rate);
            return ArtanisMigrationResult.Migrated;
        }

        /// <summary>
        /// Persists the profile only when migration changed it; every other result leaves the
        /// device untouched.
        /// </summary>
        private async Task MigrateAndPersistArtanisProfile(
            OnboardProfile profile, int sector, Feature8100.OnboardProfilesInfo profilesInfo)
        {
            var result = MigrateArtanisProfileToV10(profile, profilesInfo);

            switch (result)
            {
                case ArtanisMigrationResult.NotApplicable:
                    return;

                case ArtanisMigrationResult.Migrated:
                    // The migrated profile is written back to the sector it was read from, so the
                    // next load finds it already migrated.
                    await hidppDevice.GetFeature<Feature8100>().WriteProfileData(sector, profile);
                    Console.WriteLine(
                        "Artanis V5 to V10 migration applied. Sector: {0}",
                        sector);
                    return;

                case ArtanisMigrationResult.Inconsistent:
                    return;

                default:
                    return;
            }
        }

        /// <summary>
        /// Returns the device's current mode as read.
        /// </summary>
        public async Task<ONBOARD_MODE> IsInOnboardMode()
        {
            Feature8100 feature = hidppDevice.GetFeature<Feature8100>();
            return await feature.GetOnboardMode();
        }

        /// <summary>
        /// Flips the local flag only; no device write happens here.
        /// </summary>
        public void ToggleProfileEnabled(HIDProfile profile)
        {
            profile.Enabled = !profile.Enabled;
        }

        /// <summary>
        /// Reads the device's active sector; a sector of 0 clears ActiveProfile.
        /// </summary>
        public async Task RefreshActiveProfile()
        {
            int sector = await HidppDeviceHandle.GetFeature<Feature8100>().GetActiveProfile();
            onProfileActivated(sector);
        }

        /// <summary>
        /// Returns the first HID profile whose Sector matches, or null when none does.
        /// </summary>
        private Profile getProfileForSector(int sector)
        {
            IEnumerable<Profile> e = Profiles.Where((profile) =>
            {
                var hidProfile = profile as HIDProfile;
                return hidProfile != null && hidProfile.Sector == sector;
            }
            );
            if (e.Count() <= 0)
            {
                return null;
            }
            return e.First();
        }

        /// <summary>
        /// Without Feature8100, nothing is written and IsInHostMode is left unchanged.
        /// </summary>
        public async Task EnableHostMode()
        {
            Feature8100 f8100 = hidppDevice.GetFeature<Feature8100>();
            if (f8100 != null)
            {
                await f8100.SetOnboardMode(ONBOARD_MODE.HOST);
                IsInHostMode = true;
            }
        }

        public async Task DisableHostMode()
        {
            Feature8100 f8100 = hidppDevice.GetFeature<Feature8100>();
            if (f8100 != null)
            {
                await f8100.SetOnboardMode(ONBOARD_MODE.ONBOARD);
                IsInHostMode = false;
            }
        }

        /// <summary>
        /// Hides the base property so that each change of the flag also refreshes the active state.
        /// </summary>
        public new bool IsInHostMode
        {
            get
            {
                return base.IsInHostMode;
            }
            protected set
            {
                // The base value is stored before the refresh starts, because RefreshActiveState
                // reads IsInHostMode to choose its branch.
                if (value != IsInHostMode)
                {
                    base.IsInHostMode = value;

                    // The refresh is not awaited, so the setter returns at once.
                    Task.Run(async () =>
                    {
                        await RefreshActiveState();
                    });
                }
            }
        }

        public bool IsFormatSupported { get; private set; } = false;

        /// <summary>
        /// In host mode no onboard profile is active, so sector 0 is passed and ActiveProfile is
        /// cleared.
        /// </summary>
        public async Task RefreshActiveState()
        {
            if (IsInHostMode)
            {
                onProfileActivated(0);
            }
            else
            {
                Feature8100 f8100 = hidppDevice.GetFeature<Feature8100>();

                // The sector is applied before the resolution is read, so
                // onActiveResolutionChanged finds the new ActiveProfile; the dispatcher Invoke in
                // onProfileActivated completes before this method continues.
                int sector = await f8100.GetActiveProfile();
                onProfileActivated(sector);

                int resolution_index = await f8100.GetActiveProfileResolution();
                onActiveResolutionChanged(resolution_index);
            }
        }

        /// <summary>
        /// Sector 0 stands for no active profile; any other sector is looked up among the loaded
        /// profiles.
        /// </summary>
        private void onProfileActivated(int sector)
        {
            if (sector != 0)
            {
                // ActiveProfile is changed only on the ObservableObject dispatcher, with the
                // device's cancellation token.
                ObservableObject.Dispatcher.Invoke(() =>
                {
                    ActiveProfile = getProfileForSector(sector);

                    var hidProfile = ActiveProfile as HIDProfile;
                    if (hidProfile != null)
                    {
                        // Each activation refreshes the profile, then sets CurrentDPIIndex from
                        // its saved default DPI when it has one.
                        hidProfile.Refresh();

                        var dpi = hidProfile.SavedDefaultDPI;
                        if (dpi != null)
                        {
                            CurrentDPIIndex = dpi.Order;
                        }
                    }
                }, DispatcherPriority.Normal, CancellationTokenSrc.Token);
            }
            else
            {
                // A sector not found among the profiles also ends with ActiveProfile set to null
                // through getProfileForSector.
                ObservableObject.Dispatcher.Invoke(() =>
                {
                    ActiveProfile = null;
                });
            }
        }

        /// <summary>
        /// Updates the active profile's DPI selection and then the current index; does nothing
        /// without an active HID profile.
        /// </summary>
        private void onActiveResolutionChanged(int index)
        {
            var hidProfile = ActiveProfile as HIDProfile;
            if (hidProfile != null)
            {
                hidProfile.OnActiveDPIChange(index);
                CurrentDPIIndex = index;
            }
        }

        /// <summary>
        /// Monitoring re-arms stop on disconnect; this handler does not restart them on reconnect.
        /// </summary>
        private void OnConnectionChanged(HIDDevice device, bool is_connected)
        {
            if (!is_connected)
            {
                if (_analog_buttons_monitoring_refresher.IsEnabled)
                {
                    _analog_buttons_monitoring_refresher.Stop();
                }
            }
        }

        /// <summary>
        /// An async void timer handler, so every exception is caught and logged here instead of
        /// escaping to the dispatcher.
        /// </summary>
        private async void onHostModePollTick(object sender, EventArgs e)
        {
            try
            {
                Feature8100 f8100 = hidppDevice.GetFeature<Feature8100>();
                if (f8100 != null)
                {
                    ONBOARD_MODE onboard_mode = await f8100.GetOnboardMode();
                    // Any change in the mode flag goes through the IsInHostMode setter and
                    // refreshes the active state.
                    IsInHostMode = onboard_mode == ONBOARD_MODE.HOST;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in host mode poll tick {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Re-enables monitoring with the same timeout and frame limit as InitAsync; the returned
        /// task is not awaited.
        /// </summary>
        private void onAnalogButtonsMonitoringTick(object sender, EventArgs e)
        {
            Feature1B0C feature_1b0c = hidppDevice.GetFeature<Feature1B0C>();
            feature_1b0c?.SetMonitoringMode(
                true, _monitoring_timeout_seconds, _framerate_limit);
        }

        /// <summary>
        /// Keys combine 16-bit product IDs in a 64-bit value, from the top down; an unknown ID
        /// returns an empty string, which callers treat as no override.
        /// </summary>
        protected static string GetDeviceNameOverride(
            long productId, long extendedModelId)
        {
            // The empty string is returned for any ID not listed below.
            string result = "";

            switch ((ulong)productId)
            {
                case 0x406CC53900000000: result = "G603"; break;
                case 0xB024408500000000: result = "G604"; break;
                case 0x407FC07D00000000:
                case 0x407FC08D00000000: result = "G502"; break;
                case 0xC07E000000000000: result = "G402"; break;
                case 0xC07F000000000000: result = "G302"; break;
                case 0xC080000000000000: result = "G303"; break;
                case 0x4074000000000000: result = "G305"; break;
                case 0xC081000000000000: result = "G900"; break;
                case 0xC082000000000000: result = "G403 Wireless"; break;
                case 0xC083000000000000: result = "G403"; break;
                case 0xC084000000000000:
                case 0xC092000000000000: result = "G102 / G203"; break;
                case 0xC085000000000000: result = "Pro Mouse"; break;
                case 0x4087C09100000000: result = "G903"; break;
                case 0xC087000000000000: result = "G703"; break;
                case 0x4079C08800000000: result = "Pro Wireless"; break;
                case 0xC08B000000000000: result = "G502 Hero"; break;
                case 0xC332000000000000: result = "G502 Spectrum"; break;
                case 0xC08D000000000000: result = "G502 Wireless"; break;
                case 0xC08E000000000000: result = "MX518"; break;
                case 0xC08F000000000000: result = "G403 Wireless"; break;
                case 0x4086C09000000000: result = "G703"; break;
                case 0xB02E409D0000C096: result = "G705"; break;
                case 0xC091000000000000: result = "G900"; break;
                case 0xC086000000000000: result = "G903 SE"; break;
                case 0x409EC09700000000: result = "G303 SHROUD"; break;
                case 0x40A9C09B00000000:
                    // This key alone also depends on the extended model ID; only 0, 1 or 2 give a
                    // name, and other values leave the result empty.
                    if (extendedModelId == 0 || extendedModelId == 1 || extendedModelId == 2)
                    {
                        result = "PRO X SUPERLIGHT 2";
                    }
                    break;
                case 0xB03C40B100000000: result = "G309 LIGHTSPEED"; break;
            }
            return result;
        }

        /// <summary>
        /// Compatibility depends on the HID++ protocol version reported by the device.
        /// </summary>
        public async override Task<bool> IsCompatible() {
            Version v = await HidppDeviceHandle.GetProtocolVersion();

            // Protocol 4 or later is compatible only when host mode override is enabled; for
            // example, version 2.0 returns true without querying Feature8100.
            if (v.Major >= 4)
            {
                return await hidppDevice.GetFeature<Feature8100>().IsHostModeOverrideEnabled();
            }
            else
            {
                return true;
            }

        }
    }
}
