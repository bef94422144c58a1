/*
 * A profile editor panel that shows one device profile at a time. Assigning ProfileModel, directly
 * or through a binding, passes it to the DPI table and assignments children and rebinds the
 * report-rate, bunny-hopping, analog and lighting controls to the profile when it is a HID
 * profile. A find-button-position mode runs on a background task: it waits 125 ms, turns on the
 * assignments' button spy and locks the interface, then stops after five seconds. It also stops
 * sooner if the spy is switched off or the device changes. A short timer after the colour popup
 * closes keeps the same click from opening it again.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Windows.Markup;
using System.Windows.Threading;
using OnboardMemoryManager.Properties;
using OnboardMemoryManager.Models;
using static OnboardMemoryManager.Controllers.Lighting;
using OnboardMemoryManager.Helpers;
using Action = System.Action;

namespace OnboardMemoryManager.Components {
	/// <summary>
	/// Interaction logic for Profile.xaml
	/// </summary>
	public partial class Profile : UserControl {
		/// <summary>
		/// Every change, including one made by a binding or style, reaches
		/// onProfileModelPropertyChanged.
		/// </summary>
		public static DependencyProperty ProfileModelProperty = DependencyProperty.Register(
			"ProfileModel",
			typeof(OnboardMemoryManager.Models.Profile),
			typeof(Profile),
			new PropertyMetadata(
				null,
				new PropertyChangedCallback(onProfileModelPropertyChanged)
			)
		);

		/// <summary>
		/// Raised with "ProfileModel" and "LightingOptions" after those values change.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Bindings and styles set the property without calling the CLR setter, so the new value is
		/// forwarded to it to run its side effects. Afterwards each assignment of the enabled HID
		/// profile, when the device has one, rechecks its profile-cycle warning.
		/// </summary>
		private static void onProfileModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Any value that is not a Models.Profile arrives here as null, and the setter then
			// clears the panel's profile.
			OnboardMemoryManager.Models.Profile profile = e.NewValue as OnboardMemoryManager.Models.Profile;
			var _this = d as Profile;

			_this.ProfileModel = profile;

			if (profile != null)
			{
				var device = profile.Device;
				// A profile with no device has no assignments to recheck.
				if (device == null) return;

				var HIDProfiles = device.Profiles.OfType<OnboardMemoryManager.Models.HIDProfile>();
				var enabledProfile = HIDProfiles.FirstOrDefault(p => p.Enabled);
				// Only the first enabled HID profile is checked. The assignments are copied to a
				// list before the checks run.
				enabledProfile?.Assignments.ToList().ForEach(a => a.CheckProfileCycleWarning());
			}
		}

		private OnboardMemoryManager.Models.Profile _profileModel;

		public OnboardMemoryManager.Models.Profile ProfileModel
		{
			get
			{
				return this.GetValue(ProfileModelProperty) as OnboardMemoryManager.Models.Profile;
			}
			set
			{
				if (value != _profileModel)
				{
					// True when either profile is null or the two belong to different devices. For
					// example, moving between two profiles of one mouse gives false, so a running
					// button spy keeps going.
					var deviceChanged =
						(value != null && _profileModel != null && value.Device != _profileModel.Device) ||
						(value == null || _profileModel == null);

					this.SetValue(ProfileModelProperty, value);

					// The picker's colour is bound to the outgoing profile, so it is shut before
					// the rebinding below.
					if(ColorPickerPopup.IsOpen) {
						ColorPickerPopup.IsOpen = false;
					}

					if (deviceChanged) stopMouseButtonSpy();

					_profileModel = value;

					// The children need the model too, because they get the profile through their
					// own ProfileModel properties.
					DPITable.ProfileModel = value;
					Assignments_Control.ProfileModel = value;

					// Only HID profiles rebind the report-rate, bunny-hopping, analog and lighting
					// controls. Any other profile leaves those controls as they were.
					if (_profileModel is HIDProfile)
					{
						var hidProfile = _profileModel as HIDProfile;

						ReportRateList.ItemsSource = hidProfile.ReportRateItems;
						ReportRateWiredList.ItemsSource = hidProfile.ReportRateWiredItems;
						ReportRateWirelessList.ItemsSource = hidProfile.ReportRateWirelessItems;
						// Each binding names the profile as its Source, so none of these controls
						// depend on DataContext.
						ReportRateList.SetBinding(Selector.SelectedValueProperty, new Binding("ReportRate") { Source = hidProfile });
						ReportRateWiredList.SetBinding(Selector.SelectedValueProperty, new Binding("ReportRateWired") { Source = hidProfile });
						ReportRateWirelessList.SetBinding(Selector.SelectedValueProperty, new Binding("ReportRateWireless") { Source = hidProfile });

						// The classic list is for devices without the extended report-rate feature.
						ReportRate_Panel.Visibility = visibleIf(hidProfile.SupportsAnyReportRate && !hidProfile.SupportsExtendedReportRate);
						ReportRateExtended_Panel.Visibility = visibleIf(hidProfile.SupportsExtendedReportRate);
						// The header and its list are shown or hidden together.
						ReportRateWired_Header.Visibility = ReportRateWiredList.Visibility = visibleIf(hidProfile.HasExtendedWiredReportRate);
						ReportRateWireless_Header.Visibility = ReportRateWirelessList.Visibility = visibleIf(hidProfile.HasExtendedWirelessReportRate);
						ReportRate_Tooltip.Visibility = visibleIf(hidProfile.HasUnsupportedWirelessReportRate);

						GShiftToggle.Visibility = visibleIf(hidProfile.GShiftAssignments.Count > 0);
						BunnyHopping_Panel.Visibility = visibleIf(hidProfile.SupportsBunnyHopping);
						BunnyHoppingCheckBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("BunnyHoppingEnabled") { Source = hidProfile });
						// BaseTextBox caches the shown value on TargetUpdated, which only this flag raises.
						BunnyHoppingTimeoutTextBox.SetBinding(TextBox.TextProperty, new Binding("BunnyHoppingTimeout") { Source = hidProfile, NotifyOnTargetUpdated = true });
						Analog_Panel.Visibility = visibleIf(hidProfile.SupportsAnalogButtons);

						// The lighting modes offered come from the device, not from the profile.
						LightingOptions = hidProfile.Device.LightingOptions;
						LightingMode.SetBinding(Selector.SelectedValueProperty, new Binding("LightingEffectID") { Source = hidProfile });
						ColorPicker.SetBinding(ColorPicker.SelectedColorProperty, new Binding("SelectedColor") { Source = hidProfile, Mode = BindingMode.TwoWay });
						LaunchColorPicker.SetBinding(VisibilityProperty, new Binding("IsColorVisible") { Source = hidProfile, Converter = new BooleanToVisibilityConverter() });

						// Only a HIDMouse device has its LightingController bound to the lighting
						// panel's visibility.
						if (hidProfile.Device is OnboardMemoryManager.Models.HIDMouse) {
							Lighting_Panel.SetBinding(VisibilityProperty, new Binding("LightingController.IsSupported") { Source = hidProfile.Device, Converter = new BooleanToVisibilityConverter() });
							(hidProfile.Device as OnboardMemoryManager.Models.HIDMouse).LightingController.OnPropertyChanged("IsSupported");
						}

						OnPropertyChanged("LightingOptions");
					}

					OnPropertyChanged("ProfileModel");
				}
			}
		}
		
		/// <summary>
		/// The change callback copies the new value back through the CLR setter.
		/// </summary>
		public static DependencyProperty LightingOptionsProperty = DependencyProperty.Register(
			name: "LightingOptions",
			propertyType: typeof(ObservableCollection<LightingOption>),
			ownerType: typeof(Profile),
			typeMetadata: new PropertyMetadata(
				new PropertyChangedCallback(onLightingOptionsPropertyChanged)
			)
		);

		private static void onLightingOptionsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			(d as Profile).LightingOptions = e.NewValue as ObservableCollection<LightingOption>;
		}

		/// <summary>
		/// Collapsed, unlike Hidden, frees the control's layout space.
		/// </summary>
		private static Visibility visibleIf(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;

		public ObservableCollection<LightingOption> LightingOptions {
			get => GetValue(LightingOptionsProperty) as ObservableCollection<LightingOption>;
			set {
				if (value != LightingOptions) {
					SetValue(LightingOptionsProperty, value);
					OnPropertyChanged("LightingOptions");
				}
			}
		}

		/// <summary>
		/// The three choices shown in AnalogButtonTargetList, filled in the constructor.
		/// </summary>
		public ObservableCollection<AnalogButtonTargetItem> AnalogButtonTargetItems { get; set; } = new ObservableCollection<AnalogButtonTargetItem>();

		/// <summary>
		/// Pairs a localized caption with the AnalogButtonTarget value it selects.
		/// </summary>
		public class AnalogButtonTargetItem {
			public string Title { get; }
			public AnalogButtonTarget Value { get; }

			public AnalogButtonTargetItem(string title, AnalogButtonTarget value) {
				Title = title;
				Value = value;
			}
		}

		/// <summary>
		/// The lock and unlock handlers catch these MainWindow routed events when they reach this
		/// control, including the ones this control raises itself during the button spy.
		/// </summary>
		public Profile()
		{
			this.InitializeComponent();
			this.Loaded += OnProfileLoaded;
			FindButtonPositionTextBlock.Text = Properties.Resources.Find_Button_Position.ToUpper();

			this.AddHandler(MainWindow.OnInterfaceShouldLockEvent, new RoutedEventHandler(onInterfaceShouldLock));
			this.AddHandler(MainWindow.OnInterfaceShouldUnlockEvent, new RoutedEventHandler(onInterfaceShouldUnlock));

			AnalogButtonTargetItems.Add(new AnalogButtonTargetItem(Properties.Resources.HITS_Target_All, AnalogButtonTarget.All));
			AnalogButtonTargetItems.Add(new AnalogButtonTargetItem(Properties.Resources.HITS_Target_Left, AnalogButtonTarget.Left));
			AnalogButtonTargetItems.Add(new AnalogButtonTargetItem(Properties.Resources.HITS_Target_Right, AnalogButtonTarget.Right));
			AnalogButtonTargetList.ItemsSource = AnalogButtonTargetItems;
		}

		/// <summary>
		/// Keeps report rates, the DPI table and G-Shift from being changed while the interface is
		/// locked.
		/// </summary>
		private void onInterfaceShouldLock(object sender, RoutedEventArgs e) {
			FindButtonPosition.IsEnabled = false;
			ReportRateList.IsEnabled = false;
			ReportRateWiredList.IsEnabled = false;
			ReportRateWirelessList.IsEnabled = false;
			DPITable.IsEnabled = false;
			GShiftToggle.IsEnabled = false;
		}

		private void onInterfaceShouldUnlock(object sender, RoutedEventArgs e) {
			FindButtonPosition.IsEnabled = true;
			ReportRateList.IsEnabled = true;
			ReportRateWiredList.IsEnabled = true;
			ReportRateWirelessList.IsEnabled = true;
			DPITable.IsEnabled = true;
			GShiftToggle.IsEnabled = true;
		}

		private void OnProfileLoaded(object sender, RoutedEventArgs e)
		{
			var app = Application.Current as App;
			if (app == null) return;
			// Loaded comes again each time the control rejoins the tree; the handlers and the timer
			// are set up once.
			if (_popupClosedTimer != null) return;

			// If the spy is switched off from the assignments side, the button text is restored
			// and the interface unlocked.
			Assignments_Control.PropertyChanged += new PropertyChangedEventHandler((_sender, _e) => {
				if (_e.PropertyName == "MouseButtonSpyActive" && !(_sender as Assignments).MouseButtonSpyActive) {
					stopMouseButtonSpy();
				}
			});

			// With a 100 ms interval, _popupJustClosed stays true for about a tenth of a second
			// after each close.
			_popupClosedTimer = new DispatcherTimer(DispatcherPriority.Render, app.Dispatcher);
			_popupClosedTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
			ColorPickerPopup.Closed += new EventHandler((psender, pe) => {
				_popupJustClosed = true;
				_popupClosedTimer.Start();
			});

			_popupClosedTimer.Tick += new EventHandler((tsender, te) => {
				_popupJustClosed = false;
				_popupClosedTimer.Stop();
			});
		}

		private DispatcherTimer _popupClosedTimer;
		private bool _popupJustClosed = false;
		private void onLaunchColorPickerClick(object sender, RoutedEventArgs e) {
			// A click that lands just after the popup closes, such as the click that closed it, is
			// ignored, so the popup does not reopen at once.
			if (_popupJustClosed || ColorPickerPopup.IsOpen) return;
			ColorPickerPopup.IsOpen = true;
		}

		/// <summary>
		/// Returns an empty string when valid. Otherwise it returns the DPI table's message.
		/// </summary>
		public string LocalStateValid() {
			var validateDPITable = DPITable.Validate();
			if (validateDPITable != "") return validateDPITable;

			return "";
		}

		/// <summary>
		/// Passes the wheel on to the next enclosing ScrollViewer once the inner one is at an end.
		/// For example, with the offset equal to ScrollableHeight and Delta -120 (scrolling down),
		/// the parent scrolls instead.
		/// </summary>
		public void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var scrollViewer = sender as ScrollViewer;
			if (scrollViewer == null) return;

			var verticalOffset = scrollViewer.ContentVerticalOffset;

			if (
				verticalOffset == scrollViewer.ScrollableHeight && e.Delta < 0 ||
				verticalOffset == 0 && e.Delta > 0
			)
			{
				var parentScrollViewer = ComponentTreeTraversers.FindParent<ScrollViewer>(scrollViewer);

				if (parentScrollViewer != null)
				{
					// A new MouseWheelEvent is built from the original's device, time and delta,
					// then raised on the parent.
					var _e = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
					_e.RoutedEvent = UIElement.MouseWheelEvent;

					parentScrollViewer.RaiseEvent(_e);
				}
			}
		}

		private void Find_Button_Position_Clicked(object sender, RoutedEventArgs e) {
			// A second click while the spy runs does nothing.
			if (Assignments_Control.MouseButtonSpyActive) return;

			// The two waits run in order off the UI thread: about 125 ms until the spy starts and
			// the interface locks, then 5000 ms more until it stops.
			Task.Factory.StartNew(async () => {
				await mouseButtonSpyStartTimeout();
				await mouseButtonSpyTimeout();
			});

			// The button shows the active state at once, before the 125 ms delay ends.
			FindButtonPositionTextBlock.Text = Properties.Resources.Find_Button_Position_Active.ToUpper();
			FindButtonPositionTextBlock.Foreground = (SolidColorBrush)Application.Current.Resources["Color.RedBrush"];
		}

		public async Task mouseButtonSpyStartTimeout() {
			await Task.Delay(125);
			Assignments_Control.MouseButtonSpyActive = true;
			// This runs on a pool thread, so the routed event is raised through the dispatcher.
			Dispatcher.Invoke(new Action(() => {
				RaiseEvent(new RoutedEventArgs(MainWindow.OnInterfaceShouldLockEvent));
			}));
		}

		public async Task mouseButtonSpyTimeout() {
			await Task.Delay(5000);
			stopMouseButtonSpy();
		}

		/// <summary>
		/// Called from the timeout task, the assignments' property change and a device change. Each
		/// UI step goes through Dispatcher.Invoke, so it works from any thread.
		/// </summary>
		private void stopMouseButtonSpy() {
			Dispatcher.Invoke(new Action(() => {
				FindButtonPositionTextBlock.Text = Properties.Resources.Find_Button_Position.ToUpper();
				// Back to the button's own text colour, which reads on the button.
				FindButtonPositionTextBlock.ClearValue(TextBlock.ForegroundProperty);
			}));

			Assignments_Control.MouseButtonSpyActive = false;
			Dispatcher.Invoke(new Action(() => {
				RaiseEvent(new RoutedEventArgs(MainWindow.OnInterfaceShouldUnlockEvent));
			}));
		}
	}
}
