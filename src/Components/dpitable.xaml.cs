/*
 * Shows a profile's DPI entries in a list and turns user actions on that list into changes on the
 * entries and on the profile. Assigning ProfileModel fills the slot-count combo, binds the list to
 * the profile's DPIs and copies its feature flags. It also subscribes handlers that keep the combo
 * selection and IsAdvanced in step with the profile. Edits in the X and Y text boxes are committed
 * by HandleUserInput on focus loss, on Escape and when wheel scrolling settles, which snaps values
 * through FindNearestValid and sets Dirty. Context-menu actions find their entry through the
 * menu's placement target, and the wheel handlers share a step size, a reset timer and the active
 * text box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using OnboardMemoryManager.Models;
using OnboardMemoryManager.Properties;
using OnboardMemoryManager.Helpers;
using Action = System.Action;

namespace OnboardMemoryManager.Components
{
    /// <summary>
    /// Interaction logic for DPITable.xaml
    /// </summary>
    public partial class DPITable : UserControl
    {
        /// <summary>
        /// Mirrors ProfileModelProperty; the setter compares against it, so assigning the same
        /// profile again skips setup and leaves the subscriptions as they are.
        /// </summary>
        private Models.Profile _profileModel;
        // The handlers set on the current profile, kept to be removed when it is replaced.
        private System.Collections.Specialized.NotifyCollectionChangedEventHandler _dpisChangedHandler;
        private System.ComponentModel.PropertyChangedEventHandler _advancedChangedHandler;
        /// <summary>
        /// Text the box held when it got focus; Escape puts it back, and focus loss clears it.
        /// </summary>
        private string _focusedItemText;
        /// <summary>
        /// Raised on focus and dropped by a 500 ms timer or after one use, so only the first
        /// partial selection after focusing is widened to the whole text.
        /// </summary>
        private bool _canForceSelectAll;

        #region MouseWheelEventHandling

        /// <summary>
        /// Created on the first wheel notch over a numeric box; each 500 ms tick runs the unlock
        /// step on the active box.
        /// </summary>
        DispatcherTimer _mouseWheelScrollResetTimer;
        const int _mouseWheelScrollMin = 100;
        /// <summary>
        /// Grows by the gain on every notch and is capped at the max; the unlock step puts it back
        /// to the minimum, and comparing against that minimum is how the unlock step tells a burst
        /// of scrolling from a pause.
        /// </summary>
        int _mouseWheelScrollStep = _mouseWheelScrollMin;
        const int _mouseWheelScrollMinStep = _mouseWheelScrollMin;
        const int _mouseWheelScrollGain = 50;
        const int _mouseWheelScrollMax = 1000;
        /// <summary>
        /// Box the wheel currently edits; cleared when scrolling settles, so the next wheel use
        /// starts fresh.
        /// </summary>
        TextBox _mouseWheelActiveInput;
        #endregion


        #region Dependancy Properties

        /// <summary>
        /// Register a dependency property with the specified property name, property type, owner type and property metadata.
        /// </summary>
        public static DependencyProperty ProfileModelProperty = DependencyProperty.Register(
            "ProfileModel",
            typeof(Models.Profile),
            typeof(DPITable),
            new PropertyMetadata(null, onProfileModelPropertyChanged)
        );
        /// <summary>
        /// Set from the profile's Advanced flag when the profile is assigned, and again whenever
        /// the profile reports that property changed.
        /// </summary>
        public static readonly DependencyProperty IsAdvancedProperty = DependencyProperty.Register(
            "IsAdvanced",
            propertyType: typeof(bool),
            ownerType: typeof(DPITable),
            typeMetadata: new PropertyMetadata(OnIsAdvancedPropertyChanged)
        );
        /// <summary>
        /// Copied from the HID profile only when the profile is assigned; later changes on the
        /// profile are not followed here.
        /// </summary>
        public static readonly DependencyProperty SupportDPIYProperty = DependencyProperty.Register(
            "SupportDPIY",
            propertyType: typeof(bool),
            ownerType: typeof(DPITable)
        );
        /// <summary>
        /// Like SupportDPIY, taken once from the profile's SupportsLOD on assignment.
        /// </summary>
        public static readonly DependencyProperty SupportLODProperty = DependencyProperty.Register(
            "SupportLOD",
            propertyType: typeof(bool),
            ownerType: typeof(DPITable)
        );

        #endregion

        #region Constructor

        public DPITable()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The selected index k stands for k + 1 slots. Entries whose Order is at most k are
        /// enabled and the rest disabled, and Dirty is set whenever an entry's state flips.
        /// Example: with index 2 chosen, entries of Order 0, 1 and 2 end up enabled and any higher
        /// ones disabled.
        /// </summary>
        public void OnSlotsSelected(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox == null)
                return;

            int selectedIndex = comboBox.SelectedIndex;
            if (selectedIndex < 0)
                return;

            HIDProfile profileModel = _profileModel as HIDProfile;
            if (profileModel == null)
                return;

            // DPI model was loaded and bound, so Enable from the view
            // This is more in line with MVVM approach
            foreach (DPI DPIModel in profileModel.DPIs)
            {
                bool enable = DPIModel.Order <= selectedIndex;

                if (DPIModel.Enabled != enable)
                {
                    DPIModel.Enabled = enable;
                    profileModel.Dirty = true;

                    // Only an entry whose state just flipped can move a role. Shift goes to the
                    // entry at position k, while default and the active slot go to the first
                    // entry, so these roles follow the change in slot count.
                    if (DPIModel.IsDPIShift) SetGShift(profileModel.DPIs.ElementAt(selectedIndex));
                    if (DPIModel.IsDefault) SetDefault(profileModel.DPIs.First());
                    if (DPIModel.Selected) SetActive(profileModel.DPIs.First());
                }
            }
        }

        /// <summary>
        /// A lift-off choice marks the profile modified, as a typed value does.
        /// </summary>
        public void OnLODSelected(object sender, SelectionChangedEventArgs e)
        {
            DPI dpiModel = (sender as ComboBox)?.DataContext as DPI;
            HIDProfile profileModel = _profileModel as HIDProfile;
            if (dpiModel == null || profileModel == null)
                return;

            // Dirty is only ever raised here; picking the saved value again leaves an earlier
            // Dirty in place.
            if (dpiModel.LODValue != dpiModel.SavedLODValue)
                profileModel.Dirty = true;
        }

        public void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is TextBox textBox))
                return;

            // Save text state on focus
            _focusedItemText = textBox.Text;

            // Clear empty placeholder on focus
            if (textBox.Text == Properties.Resources.Empty)
                textBox.Text = "";

            // Select textual content after focus was gained
            _canForceSelectAll = true;
            // Queued on the dispatcher so it runs after the current focus handling finishes
            // instead of inside it.
            textBox.Dispatcher.BeginInvoke((Action)(() =>
            {
                textBox.SelectAll();
            }));


            // Cancel the "one off" SelectAll command which runs below
            DispatcherTimer timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(500),
            };

            // Each focus creates its own one-shot timer. Tick is attached just after Start, which
            // still works because the first tick only comes after the 500 ms interval.
            timer.Start();
            timer.Tick += (_sender, _args) =>
            {
                timer.Stop();
                _canForceSelectAll = false;
            };

        }

        /// <summary>
        /// While the focus window is open, the first selection change that leaves part of the text
        /// unselected is widened to all of it and the flag is dropped, so selections the user makes
        /// later are kept.
        /// </summary>
        public void OnTextBoxSelectionChanged(object sender, RoutedEventArgs e)
        {
            TextBox textBox = e.Source as TextBox;
            if (textBox == null)
                return;

            // Force entire text to be highlighted
            if (textBox.SelectionLength != textBox.Text.Count())
            {
                if (_canForceSelectAll)
                {
                    textBox.SelectAll();
                    _canForceSelectAll = false;
                }
            }
        }

        /// <summary>
        /// Commits the box through HandleUserInput before forgetting the focus-time text.
        /// </summary>
        public void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            HandleUserInput(e.Source);

            // This field has completed
            _focusedItemText = "";
        }

        /// <summary>
        /// Escape puts back the focus-time text, runs it through the same commit path as focus
        /// loss, then drops keyboard focus; other keys are ignored.
        /// </summary>
        public void OnTextBoxKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var key = e.Key;

            switch (key)
            {
                case Key.Escape:

                    var textBox = e.Source as TextBox;


                    textBox.Text = _focusedItemText;
                    HandleUserInput(textBox);

                    // Release focus
                    System.Windows.Input.Keyboard.ClearFocus();

                    break;
            }
        }

        /// <summary>
        /// Setting PlacementTarget before opening is what lets getButtonForMenuItem later recover
        /// this button from a clicked menu item, and through the button's DataContext the DPI
        /// entry.
        /// </summary>
        public void OnOptionsButtonClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Only a focused X or Y box holding an integer is stepped. The new value is snapped by
        /// FindNearestValid and written to the text box, and HandleUserInput runs on that box later
        /// from the unlock step.
        /// </summary>
        public void OnMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;

            bool isDPIXField = IsDPIXTextBox(sender);
            bool isDPIYField = IsDPIYTextBox(sender);
            if (!isDPIXField && !isDPIYField)
                return;

            if (!textBox.IsFocused)
                return;

            // Previous text box must be unlocked
            if (_mouseWheelActiveInput != null && textBox != _mouseWheelActiveInput)
                this.mouseWheelValueScrollingUnlock(_mouseWheelActiveInput);

            // Taken over even when the text turns out not to be a number below, so the unlock step
            // later acts on this box.
            _mouseWheelActiveInput = textBox;


            int currentValue = 0;
            // Text that is not a plain integer, such as the empty-slot placeholder, ends the step
            // here before the timer is touched.
            if (!Int32.TryParse(textBox.Text, out currentValue))
                return;

            // The timer is built once and reused; its tick reads _mouseWheelActiveInput at tick
            // time, so it acts on the box scrolled last.
            if (_mouseWheelScrollResetTimer == null)
            {
                _mouseWheelScrollResetTimer = new DispatcherTimer();
                _mouseWheelScrollResetTimer.Tick += (timerSender, ee) =>
                {
                    mouseWheelValueScrollingUnlock(_mouseWheelActiveInput);
                };
                _mouseWheelScrollResetTimer.Interval = TimeSpan.FromMilliseconds(500);
            }
            _mouseWheelScrollResetTimer.Start();

            DPI dpiModel = _mouseWheelActiveInput.DataContext as DPI;
            if (dpiModel == null)
                return;

            // The step is rounded to whole hundreds before applying the wheel direction. Halves
            // round to even, so a step of 150 rounds to 200 and 250 rounds to 200 too; the value
            // always moves by a multiple of 100 whatever the magnitude of Delta.
            currentValue = currentValue + ((int)Math.Round(_mouseWheelScrollStep / 100.0f, 0) * 100 * Math.Sign(e.Delta));

            // Find nearest valid value - in case it's out of range
            textBox.Text = dpiModel.FindNearestValid(currentValue, isDPIYField).ToString();

            // Each wheel notch within the timer window adds 50 to the step, up to 1000. Faster
            // scrolling therefore makes bigger jumps: 100, 200, 200, 200, 300, 400 and so on.
            _mouseWheelScrollStep += _mouseWheelScrollGain;
            // Example, assuming FindNearestValid keeps each value: text 800 and three quick
            // notches up give 900, 1100 and 1300, as the step goes 100, 150 and 200 and ends at
            // 250.
            _mouseWheelScrollStep = Math.Min(_mouseWheelScrollStep, _mouseWheelScrollMax);

            // Marking the event handled keeps ancestors, such as a scrolling list, from also
            // reacting to the notch.
            e.Handled = true;

        }

        /// <summary>
        /// Example: a burst of notches leaves the step at 250. 500 ms after the last notch, the
        /// first tick resets it to 100 and restarts the timer. 500 ms after that, the second tick
        /// stops the timer, clears the active box and commits its text.
        /// </summary>
        void mouseWheelValueScrollingUnlock(TextBox activeInput = null)
        {
            if (activeInput == null)
                activeInput = _mouseWheelActiveInput;

            if (activeInput == null)
                return;

            // Any notch raises the step above the minimum, so this is true on the first call after
            // scrolling and false on the next.
            bool wasScrolling = _mouseWheelScrollStep != _mouseWheelScrollMin;

            _mouseWheelScrollStep = _mouseWheelScrollMinStep;

            // This handler is only called once. On first call, only speed needs to be reset
            // because scrolling must already be locked to the text box under the cursor. On
            // second call, we can reset the text box because scrolling while pointer is not
            // hovering the text box has timed out.
            if (wasScrolling)
            {
                _mouseWheelScrollResetTimer.Start();
            }
            else
            {
                // No timer exists yet when the wheel has only turned over a box without a number.
                _mouseWheelScrollResetTimer?.Stop();
                // Cleared before committing, so a later wheel use starts on whatever box it hits.
                _mouseWheelActiveInput = null;
                HandleUserInput(activeInput);
            }

            return;

        }

        /// <summary>
        /// Follows the menu item to its ContextMenu and then to that menu's placement target. A
        /// submenu item, whose parent is another MenuItem, or any break in the chain gives null.
        /// </summary>
        Button getButtonForMenuItem(object sender)
        {
            MenuItem menuItemSender = sender as MenuItem;
            if (menuItemSender == null)
                return null;

            ContextMenu contextMenu = menuItemSender.Parent as ContextMenu;
            if (contextMenu == null)
                return null;

            return contextMenu.PlacementTarget as Button;
        }

        /// <summary>
        /// Climbs logical parents from the button until it meets an element named DPIRow; returns
        /// null when none is found or that element is not a Border.
        /// </summary>
        Border getRowForMenuItem(object sender)
        {
            FrameworkElement element = this.getButtonForMenuItem(sender);
            while (element != null && element.Name != "DPIRow")
            {
                element = element.Parent as FrameworkElement;
            }
            if (element == null)
            {
                return null;
            }

            return element as Border;
        }

        /// <summary>
        /// Null when the chain back to the button breaks or the button's DataContext is not a DPI.
        /// </summary>
        DPI getDPIModelForMenuItem(object sender)
        {
            Button button = this.getButtonForMenuItem(sender);
            if (button == null)
                return null;

            return button.DataContext as DPI;
        }

        /// <summary>
        /// Looks up the row's options button by name and takes its DataContext as the entry.
        /// </summary>
        DPI getDPIModelForRow(object sender)
        {
            Border row = sender as Border;
            Button button = row.FindName("DPIOptionsButton") as Button;
            if (button == null)
                return null;

            return button.DataContext as DPI;
        }

        /// <summary>
        /// Linking copies X into Y so the pair starts equal; unlinking leaves Y as it is. Either
        /// toggle sets Dirty.
        /// </summary>
        private void OnToggleLink(Object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            if (button == null)
                return;

            var DPIModel = button.DataContext as DPI;
            if (DPIModel == null)
                return;

            DPIModel.IsLinked = !DPIModel.IsLinked;

            if (DPIModel.IsLinked)
                DPIModel.YValue = DPIModel.Value;

            if (_profileModel is HIDProfile profileModel)
                profileModel.Dirty = true;
        }

        /// <summary>
        /// Puts X, Y and the lift-off value back to their saved values; it goes ahead only when
        /// FindParent returns an element for the button, and it does not touch Dirty.
        /// </summary>
        private void OnResetDPIItemClick(Object sender, RoutedEventArgs e)
        {
            DPI model = getDPIModelForMenuItem(sender);
            if (model == null)
                return;

            Button button = getButtonForMenuItem(sender);
            if (button == null)
                return;

            FrameworkElement ParentOfButton = button.FindParent<StackPanel>();
            if (ParentOfButton == null)
                return;

            // Nothing to do if values were not changed
            if (model.Value != model.SavedValue)
                model.Value = model.SavedValue;
            if (model.YValue != model.SavedYValue)
                model.YValue = model.SavedYValue;

            // NOTE: LOD value needs to be set within range (1 ~ 3)
            int defaultLODValue = model.SavedLODValue;
            if (model.LODValue != defaultLODValue)
                model.LODValue = defaultLODValue;

        }

        private void OnSetDefaultClick(Object sender, RoutedEventArgs e)
        {
            SetDefault(getDPIModelForMenuItem(sender));
        }

        /// <summary>
        /// Makes the given entry the only default, setting Dirty only when another entry loses the
        /// flag. Example: if entry 3 was default and entry 1 is chosen, entry 3 is cleared, Dirty
        /// is set, then entry 1 is marked.
        /// </summary>
        void SetDefault(DPI dpiModel)
        {
            if (dpiModel == null)
                return;

            var profileModel = _profileModel as HIDProfile;
            if (profileModel == null)
                return;

            foreach (var DPIModel in profileModel.DPIs)
            {
                if (DPIModel == dpiModel)
                    continue;

                if (DPIModel.IsDefault)
                {
                    DPIModel.IsDefault = false;
                    profileModel.Dirty = true;
                }
            }

            dpiModel.IsDefault = true;
        }

        private void OnSetGShiftClick(Object sender, RoutedEventArgs e)
        {
            SetGShift(getDPIModelForMenuItem(sender));
        }

        /// <summary>
        /// Same pattern as SetDefault for the shift role: every other entry loses IsDPIShift, and
        /// Dirty is set only for those that had it.
        /// </summary>
        void SetGShift(DPI dpiModel)
        {
            if (dpiModel == null)
                return;

            var profileModel = _profileModel as HIDProfile;
            if (profileModel == null)
                return;

            foreach (var DPIModel in profileModel.DPIs)
            {
                if (DPIModel == dpiModel)
                    continue;

                if (DPIModel.IsDPIShift)
                {
                    DPIModel.IsDPIShift = false;
                    profileModel.Dirty = true;
                }
            }

            dpiModel.IsDPIShift = true;
        }

        private void OnSetActiveClick(Object sender, RoutedEventArgs e)
        {
            SetActive(getDPIModelForMenuItem(sender));
        }

        /// <summary>
        /// Asks the device to switch to this entry. A disabled entry, a non-HID profile, a
        /// non-mouse device and host mode each end it early.
        /// </summary>
        void SetActive(DPI dpiModel)
        {
            if (dpiModel == null || !dpiModel.Enabled)
                return;

            var profileModel = _profileModel as HIDProfile;
            if (profileModel == null)
                return;

            var deviceModel = _profileModel.Device as HIDMouse;
            if (deviceModel == null)
                return;

            // Position is one-based, so the third entry in DPIs sends 3. The device call then
            // starts on the thread pool and is not awaited, so the handler returns at once; the
            // token given to Task.Run only keeps the task from starting if it is already canceled.
            int selectedIndex = profileModel.DPIs.IndexOf(dpiModel) + 1;

            if (deviceModel.IsInHostMode)
                return;

            // Still keep task running in the background
            System.Threading.Tasks.Task.Run(async () => await deviceModel.SetCurrentDPI(selectedIndex), deviceModel.CancellationTokenSrc.Token);

        }
        #endregion

        /// <summary>
        /// Values set by binding or XAML reach the setup in the CLR setter only through this
        /// callback.
        /// </summary>
        private static void onProfileModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dpiTable = d as DPITable;
            dpiTable.ProfileModel = e.NewValue as Models.Profile;
        }

        public Models.Profile ProfileModel
        {
            get
            {
                return GetValue(ProfileModelProperty) as Models.Profile;
            }
            set
            {
                // Setup runs only when the profile really changes. The field is set before the
                // property, so the change callback coming back here finds it done. The handlers
                // the previous profile got are removed, so it no longer drives this table.
                if (value != _profileModel)
                {
                    if (_profileModel is HIDProfile oldHidProfileModel)
                    {
                        oldHidProfileModel.DPIs.CollectionChanged -= _dpisChangedHandler;
                        oldHidProfileModel.PropertyChanged -= _advancedChangedHandler;
                    }
                    _profileModel = value;
                    SetValue(ProfileModelProperty, value);


                    HIDProfile hidProfileModel = _profileModel as HIDProfile;
                    if (hidProfileModel != null)
                    {
                        this.IsAdvanced = hidProfileModel.Advanced;
                        this.SupportDPIY = hidProfileModel.SupportsDPIY;
                        this.SupportLOD = hidProfileModel.SupportsLOD;
                        // Rebuilt on every profile change; being a plain property, it raises no
                        // change notification when replaced.
                        this.LiftOffDistances = new List<string> {
                            string.Format(Properties.Resources.LiftOffDistance_Low),
                            string.Format(Properties.Resources.LiftOffDistance_Medium),
                            string.Format(Properties.Resources.LiftOffDistance_High)
                        };

                        // Filled with one item per DPI entry, item i standing for i + 1 slots. The
                        // first item uses the singular text, and the rest use the plural text
                        // formatted with their count.
                        SlotsCombo.Items.Clear();
                        int i = 0;

                        // How to pre-select visually
                        Action refreshDpiSlotCountSelection = () =>
                        {
                            // Count enabled values
                            int activatedCount = 0;
                            // Counts only the leading run of enabled entries. Example: enabled,
                            // enabled, disabled, enabled gives 2 and selects index 1; a disabled
                            // first entry leaves the selection as it was.
                            foreach (var entry in hidProfileModel.DPIs)
                            {
                                bool entryIsActivated = entry.Enabled;
                                if (!entryIsActivated)
                                    break;
                                activatedCount++;
                            }

                            if (activatedCount == 0)
                                return;

                            SlotsCombo.SelectedIndex = activatedCount - 1;
                        };
                        _dpisChangedHandler = (_sender, _e) => {
                             refreshDpiSlotCountSelection();
                        };
                        // Runs on changes to the collection itself, such as adds, removals or
                        // replacements, not when an entry's Enabled changes.
                        hidProfileModel.DPIs.CollectionChanged += _dpisChangedHandler;

                        foreach (var DPIModel in hidProfileModel.DPIs)
                        {
                            // Add number of slots the user can pick from comboSelect
                            if (i < 1)
                                SlotsCombo.Items.Add(String.Format(Properties.Resources.Slot_Count_Singular));
                            else
                                SlotsCombo.Items.Add(String.Format(Properties.Resources.Slot_Count_Plural, i + 1));

                            i++;
                        }

                        // Assign all DPI values to the listbox
                        DPIXListBox.ItemsSource = hidProfileModel.DPIs;
                        // Called after the combo is filled, so the index it sets exists.
                        refreshDpiSlotCountSelection();

                        // Observe 
                        _advancedChangedHandler = (_sender, _e) => {
                            // Only the Advanced property is followed; other profile changes are
                            // ignored here.
                            if (_e.PropertyName == "Advanced")
                            {
                                var changedProfile = _sender as HIDProfile;
                                if (_sender != null)
                                {
                                    this.IsAdvanced = changedProfile.Advanced;
                                }
                            }
                        };
                        _profileModel.PropertyChanged += _advancedChangedHandler;
                    }
                }
            }
        }

        private static void OnIsAdvancedPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var dpiTable = sender as DPITable;
            dpiTable.IsAdvanced = (bool)e.NewValue;
        }

        public bool IsAdvanced
        {
            get { return (bool)GetValue(IsAdvancedProperty); }
            set { SetValue(IsAdvancedProperty, value); }
        }

        public bool SupportDPIY
        {
            get { return (bool)GetValue(SupportDPIYProperty); }
            set { SetValue(SupportDPIYProperty, value); }
        }

        public bool SupportLOD
        {
            get { return (bool)GetValue(SupportLODProperty); }
            set { SetValue(SupportLODProperty, value); }
        }


        public List<String> LiftOffDistances { get; set; }

        /// <summary>
        /// Boxes are recognized by their XAML name; any other text box is ignored by the wheel and
        /// commit logic.
        /// </summary>
        bool IsDPIXTextBox(object element)
        {
            var textBox = element as TextBox;
            if (textBox == null)
                return false;

            return textBox.Name == "DPIXTextBox";
        }
        bool IsDPIYTextBox(object element)
        {
            var textBox = element as TextBox;
            if (textBox == null)
                return false;

            return textBox.Name == "DPIYTextBox";
        }

        /// <summary>
        /// Commits one X or Y box to its entry. Text with letters, symbols or nothing in it is
        /// first replaced by the entry's value, or by the placeholder when the entry is off, and
        /// its validation error is cleared. If X, Y and LOD still equal their saved values, nothing
        /// more happens. Otherwise an integer is snapped through FindNearestValid and, when the
        /// result is positive, written to X or Y; the entry is then enabled, Dirty set and the box
        /// updated.
        /// </summary>
        void HandleUserInput(object element)
        {
            TextBox textBox = element as TextBox;
            if (textBox == null)
                return;


            bool isDPIXField = IsDPIXTextBox(element);
            bool isDPIYField = IsDPIYTextBox(element);
            if (!isDPIXField && !isDPIYField)
                return;

            string str = textBox.Text;

            int value;
            // Examples: "-400" and "1,600" count as symbols, so the box is reset to the entry's
            // value. " 800 " does not, since the regex allows whitespace, and int.TryParse accepts
            // it with its spaces.
            bool emptyOrWhitespace = str.Trim() == "" || str.Trim() == Properties.Resources.Empty;
            bool isValueInteger = int.TryParse(str, out value);

            bool containsLetters = str.Any(char.IsLetter);
            bool containsSymbols = Regex.IsMatch(str, @"[^a-zA-Z0-9\s]");

            DPI dpiModel = textBox.DataContext as DPI;
            if (dpiModel == null)
                return;


            HIDProfile profileModel = _profileModel as HIDProfile;
            if (profileModel == null)
                return;

            // Invalid types means its an empty or bad value, return to current state
            if (containsLetters || containsSymbols || emptyOrWhitespace)
            {
                textBox.Text = dpiModel.Enabled ? dpiModel.Value.ToString() : Properties.Resources.Empty;
                Validation.ClearInvalid(textBox.GetBindingExpression(TextBox.TextProperty));
            }

            // Prevent further action if no DPI values were changed
            if (dpiModel.Value == dpiModel.SavedValue && 
                dpiModel.YValue == dpiModel.SavedYValue && 
                dpiModel.LODValue == dpiModel.SavedLODValue)
                    return;

            if (isValueInteger)
            {
                var nearestValidValue = dpiModel.FindNearestValid(value, isDPIYField);

                // Found valid match
                if (nearestValidValue > 0)
                {
                    // put nearest value into vm field
                    if (isDPIXField)
                    {
                        // Writing X on a linked entry drags Y along, while writing Y never touches
                        // X. The entry is enabled below, so a value typed into an off slot turns
                        // it on.
                        dpiModel.Value = nearestValidValue;
                        if (dpiModel.IsLinked)
                            dpiModel.YValue = dpiModel.Value;
                    }
                    else if (isDPIYField)
                    {
                        dpiModel.YValue = nearestValidValue;
                    }

                    // Enable this DPI
                    dpiModel.Enabled = true;

                    // Profile is now updated
                    profileModel.Dirty = true;

                    // Display value from the view
                    textBox.Text = nearestValidValue.ToString();
                }

                // Is the current DPI selected?
                HIDMouse mouseModel = _profileModel?.Device as HIDMouse;
                if (mouseModel != null)
                {
                    // Selected is recomputed against the device's current index whenever the text
                    // parsed as an integer, whether or not a valid match was found.
                    dpiModel.Selected = (dpiModel.Order == mouseModel.CurrentDPIIndex);
                }
                
            }
            else
            {
                // Return to holding state
                textBox.Text = dpiModel.Enabled ? dpiModel.Value.ToString() : Properties.Resources.Empty;
            }

        }


        public string Validate()
        {
            return "";
        }
    }

    /// <summary>
    /// LODValue runs 1 ~ 3 and the lift-off combo index 0 ~ 2.
    /// </summary>
    public class LODIndexConverter : IValueConverter
    {
        /// <summary>
        /// Lift-off 3 shows as combo index 2, and choosing index 0 stores 1; both directions expect
        /// a boxed int.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)value - 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)value + 1;
        }
    }
}
