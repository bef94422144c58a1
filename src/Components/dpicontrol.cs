using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using OnboardMemoryManager.Properties;
using OnboardMemoryManager.Models;
using OnboardMemoryManager.Helpers;
using System.Collections.Specialized;
using Action = System.Action;

namespace OnboardMemoryManager.Components
{
    /// <summary>
    /// Interaction logic for DPIControl.xaml
    /// </summary>
    public partial class DPIControl : UserControl
    {  
        /// <summary>
        /// Registered under the same name as UIElement.IsEnabled. This one is what pushes the state
        /// down to the inner text boxes.
        /// </summary>
        public static readonly new DependencyProperty IsEnabledProperty = 
            DependencyProperty.Register("IsEnabled", 
                typeof(bool), typeof(DPIControl), 
                new PropertyMetadata(OnIsEnabledPropertyChanged));

        private static void OnIsEnabledPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) 
        { 
            DPIControl control = sender as DPIControl; 
            // Routes bound values through the CLR setter so the text boxes follow. Setting the
            // same value again raises no further callback, so this does not recurse.
            control.IsEnabled = (bool)e.NewValue; 
        } 

        // Make sure if you set it, it's also updated at the control level
        public new bool IsEnabled 
        { 
            get { return (bool)GetValue(IsEnabledProperty); }  
            set
            {
                SetValue(IsEnabledProperty, value);
                // Only boxes currently in the visual tree are touched. Items generated later keep
                // their own state.
                IEnumerable<TextBox> textBoxes = GetTextBoxes();
                foreach (TextBox textBox in textBoxes)
                {
                    textBox.IsEnabled = value;
                }
            }
        }

        // Make this globally accessible
        private string _focusedItemText = "";
        /// <summary>
        /// Open from focus until the first forced SelectAll, the 500 ms focus timer or the 200 ms
        /// timer after a mouse up, whichever comes first.
        /// </summary>
        private bool _canForceSelectAll = false;

        // Mouse wheel stuff
        private DispatcherTimer _mouseWheelScrollResetTimer;
        private const int _mouseWheelScrollMin = 100;
        private const int _mouseWheelScrollMinStep = 100;
        private const int _mouseWheelScrollGain = 50;
        private const int _mouseWheelScrollMax = 1000;
        /// <summary>
        /// Grows by 50 per wheel notch, from 100 up to 1000, and drops back to 100 when scrolling
        /// pauses.
        /// </summary>
        private int _mouseWheelScrollStep = _mouseWheelScrollMinStep;
        private TextBox _mouseWheelActiveInput = null;
 
        public DPIControl()
        {
            InitializeComponent();
            this.Loaded += OnDPIControlLoaded;
        }

        public void OnDPIControlLoaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);

            if (window != null)
            {
                // Loaded comes again each time the control rejoins the tree, so the handlers are
                // removed first and the window holds them once.
                window.MouseUp -= OnWindowMouseUp;
                window.MouseDown -= OnWindowMouseDown;
                window.MouseUp += OnWindowMouseUp;
                window.MouseDown += OnWindowMouseDown;
            }
        }

        public void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = e.Source as TextBox;
            if (textBox == null)
            {
                return;
            }

            ListBoxItem listBoxItem = textBox.FindParent<ListBoxItem>();
            if (listBoxItem == null)
            {
                return;
            }

            _focusedItemText = textBox.Text;
            // The placeholder for an empty entry is cleared so typing starts from a blank box.
            if (textBox.Text == Properties.Resources.Empty)
            {
                textBox.Text = "";
            }

            DPI DPIContext = listBoxItem.DataContext as DPI;
            // Focusing an entry enables it. HandleUserInput disables it again if it is left empty.
            DPIContext.Enabled = true;

            // Defensive. Temporary.
            _canForceSelectAll = true;
            // Deferred so the select-all runs after the focusing click has placed the caret.
            textBox.Dispatcher.BeginInvoke(new Action(() =>
            {
                textBox.SelectAll();
            }));

            // A new timer is made on every focus. Each one stops itself after its single tick.
            var timer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(500),
            };
 
            timer.Start();
            timer.Tick += (_sender, _args) =>
            {
                timer.Stop();
                _canForceSelectAll = false;
            };
        }

        // Make sure the text always gets selected right off the bat
        public void OnTextBoxSelectionChanged(object sender, RoutedEventArgs e)
        {
            TextBox textBox = e.Source as TextBox;
            if (textBox == null)
            {
                return;
            }

            // Fires only while the window is open and the text is not already fully selected. The
            // flag is cleared so the user's next selection is kept.
            if ((textBox.SelectionLength != textBox.Text.Count()) && (_canForceSelectAll))
            {
                textBox.SelectAll();
                _canForceSelectAll = false;
            }
        }

        public void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            ListBoxItem listBoxItem = textBox.FindParent<ListBoxItem>();
            if (listBoxItem == null)
            {
                return;
            }

            // Switching to another box drops the accelerated step so the new box starts at 100,
            // and commits what the wheel wrote into the previous box.
            if (_mouseWheelActiveInput != null && textBox != _mouseWheelActiveInput)
            {
                // Reset the previous one; with the step already reset, the unlock commits it
                _mouseWheelScrollStep = _mouseWheelScrollMin;
                mouseWheelValueScrollingUnlock(_mouseWheelActiveInput);
            }
                                
            _mouseWheelActiveInput = textBox;

            // Start a mouse wheel scrolling count
            int value;
            // Non-numeric text, including the placeholder, ignores the wheel. The box still
            // becomes the active input.
            if (!int.TryParse(textBox.Text, out value))
            {
                // Unable to parse value
                return;
            }

            // Created once and shared by all boxes. Its ticks always act on whichever box is
            // active at that moment.
            if (_mouseWheelScrollResetTimer == null)
            {
                _mouseWheelScrollResetTimer = new DispatcherTimer();
                _mouseWheelScrollResetTimer.Tick += (timersender, ee) =>
                {
                    mouseWheelValueScrollingUnlock(_mouseWheelActiveInput);
                };
                _mouseWheelScrollResetTimer.Interval = TimeSpan.FromMilliseconds(500);
            }
            _mouseWheelScrollResetTimer.Start();

            var DPIContext = listBoxItem.DataContext as DPI;

            // Bump the value up or down
            value += ((int)Math.Round(_mouseWheelScrollStep / (double)_mouseWheelScrollMinStep, 0) * _mouseWheelScrollMinStep) * Math.Sign(e.Delta);
            // The written value comes from the model's FindNearestValid, not from the raw sum.
            textBox.Text = DPIContext.FindNearestValid(value).ToString();

            // Increase the scroll step value for future scrolling
            _mouseWheelScrollStep += _mouseWheelScrollGain;
            _mouseWheelScrollStep = Math.Min(_mouseWheelScrollStep, _mouseWheelScrollMax);
        }

        /// <summary>
        /// Two-stage release. The first tick after scrolling only resets the step and keeps the
        /// timer running. A tick with the step already at 100 stops the timer and commits the box.
        /// </summary>
        private void mouseWheelValueScrollingUnlock(TextBox activeInput = null)
        {
            if (activeInput == null)
            {
                // Assume it's the short timer
                activeInput = _mouseWheelActiveInput;
            }
            if (activeInput == null)
            {
                return;
            }
            // Any notch leaves the step at 150 or more, so a commit always comes one tick after
            // the step is reset.
            bool longTimer = _mouseWheelScrollStep != _mouseWheelScrollMin;
            _mouseWheelScrollStep = _mouseWheelScrollMin;
            if (longTimer)
            {
                // Reset the timer for longer
                _mouseWheelScrollResetTimer.Start();
                return;
            }
            // No timer exists yet when the wheel has only turned over a box without a number.
            _mouseWheelScrollResetTimer?.Stop();
            _mouseWheelActiveInput = null;
            HandleUserInput(activeInput);
        }

        public void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving a box commits its text. Clearing the saved text makes a later Escape restore
            // an empty string.
            HandleUserInput(e.Source);
            _focusedItemText = "";
        }

        public void OnTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            // Restore prototype behavoiur around return keys. We've decided
            // this will be desirable going forward.
            // If we're JUST hitting return, then move to the next text box
            if (e.Key == Key.Return)
            {
                // Infuriatingly, there's no other way to get a list of the text boxes in the order in which they appear
                // or know for sure what their tab index is
                List<TextBox> orderedTextBoxes = GetCurrentOrderTextBoxes().ToList();
                
                // Enter moves to the next box in model Order. From the last box, focus moves on to
                // the next element in tab order.
                int count = orderedTextBoxes.Count();
                for (int i = 0; i < count; i++)
                {
                    if (orderedTextBoxes[i].IsFocused)
                    {
                        if (i < count - 1)
                        {
                            orderedTextBoxes[i + 1].Focus();
                            break;
                        }

                        // OK, it's the last one.. so force the cursor over to the main…
                        var focusDirection = FocusNavigationDirection.Next;
                        var request = new TraversalRequest(focusDirection);

                        var elementWithFocus = Keyboard.FocusedElement as UIElement;
                        if (elementWithFocus == null)
                        {
                            break;
                        }

                        elementWithFocus.MoveFocus(request);
                        break;
                    }
                }
            }
            
            // Restore prototype behaviour around escape keys.
            if (e.Key == Key.Escape)
            {
                TextBox textBox = e.Source as TextBox;
                // Escape restores the text saved at focus and commits it. Clearing focus then
                // raises LostFocus, which commits the same text again.
                textBox.Text = _focusedItemText;
                HandleUserInput(textBox);
                Keyboard.ClearFocus();
            }
        }

        private TextBox getTextBoxForMenuItem(Object sender)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return null;
            }

            ContextMenu contextMenu = menuItem.Parent as ContextMenu;
            if (contextMenu == null)
            {
                return null;
            }
            
            // The context menu lives outside the box's visual tree. PlacementTarget is the only
            // link back to the box.
            return contextMenu.PlacementTarget as TextBox;
        }

        private DPI getDPIModelForMenuItem(Object sender)
        {
            TextBox textBox = getTextBoxForMenuItem(sender);
            if (textBox == null)
            {
                return null;
            }
            return textBox.DataContext as DPI;
        }

        private void OnClearDPIItemClick(object sender, RoutedEventArgs e)
        {
            TextBox textBox = getTextBoxForMenuItem(sender);
            if (textBox == null)
            {
                return;
            }
            textBox.Text = "";
        }

        private void OnSetDefaultClick(object sender, RoutedEventArgs e)
        {
            DPI DPI = getDPIModelForMenuItem(sender);
            if (DPI == null)
            {
                return;
            }

            HIDProfile profile = _profileModel as HIDProfile;
            if (profile == null)
            {
                return;
            }

            // Only one entry per profile may be the default. Dirty is set only when another entry
            // loses the flag.
            foreach (DPI d in profile.DPIs)
            {
                if(d != DPI && d.IsDefault)
                {
                    d.IsDefault = false;
                    profile.Dirty = true;
                }
            }

            DPI.IsDefault = true;
        }

        private void OnSetGShiftClick(object sender, RoutedEventArgs e)
        {
            DPI DPI = getDPIModelForMenuItem(sender);
            if (DPI == null)
            {
                return;
            }

            HIDProfile profile = _profileModel as HIDProfile;
            if (profile == null)
            {
                return;
            }

            // Same single-owner rule for the shift entry.
            foreach (DPI d in profile.DPIs)
            {
                if(d != DPI && d.IsDPIShift)
                {
                    d.IsDPIShift = false;
                    profile.Dirty = true;
                }
            }

            DPI.IsDPIShift = true;
        }

        private void OnSetActiveClick(object sender, RoutedEventArgs e)
        {
            DPI DPI = getDPIModelForMenuItem(sender);
            if (DPI == null)
            {
                return;
            }

            HIDProfile hidProfile = _profileModel as HIDProfile;
            if (hidProfile == null)
            {
                return;
            }

            HIDMouse hidDevice = _profileModel?.Device as HIDMouse;
            if (hidDevice == null)
            {
                return;
            }

            // The device index is one-based. An entry missing from the list gives 0.
            int index = hidProfile.DPIs.IndexOf(DPI) + 1;
            // The token only prevents the call from starting if it is already cancelled.
            Task.Run(async () =>
            {
                await hidDevice.SetCurrentDPI(index);
            }, hidDevice.CancellationTokenSrc.Token);
        }

        // For when the user does something to change the subtext
        private void HandleUserInput(Object element)
        {
            TextBox textBox = element as TextBox;
            if (textBox == null)
            {
                return;
            }
            
            ListBoxItem listBoxItem = textBox.FindParent<ListBoxItem>();
            if (listBoxItem == null)
            {
                return;
            }
            
            string text = textBox.Text;

            DPI DPIModel = listBoxItem.DataContext as DPI;
            // Whitespace and the placeholder both count as empty.
            bool empty = (text.Trim() == "" || text.Trim() == Properties.Resources.Empty);
            int newValue;
            bool valid = int.TryParse(text, out newValue);

            if (DPIModel == null)
            {
                return;
            }

            // Numeric or empty text is committed. Anything else reverts the box to the model's
            // value.
            if (empty || valid)
            {
                int oldValue = DPIModel.Value;
                if (valid)
                {
                    int foundValid = DPIModel.FindNearestValid(newValue);
                    DPIModel.Value = foundValid;
                    // A nearest valid value of 0 or less disables the entry and shows the
                    // placeholder.
                    DPIModel.Enabled = foundValid > 0;
                    textBox.Text = DPIModel.Enabled ? DPIModel.Value.ToString() : Properties.Resources.Empty;
                }
                else
                {
                    DPIModel.Value = 0;
                    DPIModel.Enabled = false;
                }

                // Check to see if there's at least one DPI item that still has a value
                bool anySet = false;
                // Enumerating ordered boxes also rewrites any non-numeric text to the placeholder.
                foreach (TextBox tb in GetOrderedTextBoxes())
                {
                    ListBoxItem lboxItem = tb.FindParent<ListBoxItem>();
                    if (lboxItem != null)
                    {
                        DPI dpi = lboxItem.DataContext as DPI;
                        if (dpi.Enabled)
                        {
                            anySet = true;
                            break;
                        }
                    }
                }

                // Don't allow disabling all DPIs
                if (!anySet && !DPIModel.Enabled)
                {
                    DPIModel.Enabled = true;
                    DPIModel.Value = oldValue;
                    textBox.Text = DPIModel.Value.ToString();
                }

                // Stash these, since they need to be maintained
                bool wasDPIShift = false;
                bool wasDefault = false;
                // A disabled entry cannot hold the shift or default flag. The flags move to the
                // first enabled entry in the loop below.
                if (!DPIModel.Enabled)
                {
                    wasDPIShift = DPIModel.IsDPIShift;
                    wasDefault = DPIModel.IsDefault;

                    DPIModel.IsDPIShift = false;
                    DPIModel.IsDefault = false;
                }

                HIDMouse hidMouse = _profileModel?.Device as HIDMouse;
                if (hidMouse != null)
                {
                    DPIModel.Selected = DPIModel.Order == hidMouse.CurrentDPIIndex;
                }

                // Need to possibly reorder
                int index = 0;
                // Boxes are ranked by numeric text ascending, with empty ones last. TabIndex and
                // Order follow that rank, so the lowest enabled entry receives any moved flags.
                foreach (TextBox tb in GetOrderedTextBoxes())
                {
                    ListBoxItem lboxItem = tb.FindParent<ListBoxItem>();
                    if (lboxItem != null)
                    {
                        lboxItem.TabIndex = index;
                        // DPIModel is reused here and no longer refers to the edited entry after
                        // the loop.
                        DPIModel = lboxItem.DataContext as DPI;
                        DPIModel.Order = index;
                        if (wasDPIShift && DPIModel.Enabled)
                        {
                            DPIModel.IsDPIShift = true;
                            wasDPIShift = false;
                        }
                        if (wasDefault && DPIModel.Enabled)
                        {
                            DPIModel.IsDefault = true;
                            wasDefault = false;
                        }

                        index++;
                    }
                }
            }
            else
            {
                DPIModel.Enabled = DPIModel.Value > 0;
                // Invalid text falls back to the model, shown as the placeholder when the entry is
                // disabled.
                textBox.Text = DPIModel.Enabled ? DPIModel.Value.ToString() : Properties.Resources.Empty;
            }
        }//End HandleUserInput

        /// <summary>
        /// Returns an empty string when at least one entry holds a nonzero value the model accepts,
        /// and the failure message otherwise. It also rewrites non-numeric box text.
        /// </summary>
        public string Validate()
        {
            // At least one value must be > 0
            bool valid = false;
            foreach(TextBox tb in GetOrderedTextBoxes())
            {
                ListBoxItem lboxItem = tb.FindParent<ListBoxItem>();
                if (lboxItem != null)
                {
                    DPI dpi = lboxItem.DataContext as DPI;
                    if(dpi.Value != 0 && dpi.IsDPIValid(dpi.Value))
                    {
                        valid = true;
                    }
                }
            }

            if (!valid)
            {
                return Properties.Resources.Validity_Failed_No_DPI_Value;
            }

            return "";
        }

        // Get lists of stuff
        private IEnumerable<TextBox> GetTextBoxes()
        {
            return this.FindVisualChildren<TextBox>();
        }

        private IEnumerable<TextBox> GetCurrentOrderTextBoxes()
        {
            return GetTextBoxes().OrderBy(item =>
            {
                var listBoxItem = item.FindParent<ListBoxItem>();
                
                // Return something crazy big if nothing found
                if (listBoxItem == null)
                {
                    // Boxes outside a list item sort after all others.
                    return Double.PositiveInfinity;
                }

                // Otherwise return the tab index
                return (listBoxItem.DataContext as DPI).Order;
            });
        }

        /// <summary>
        /// Deferred: the text rewrite happens each time the result is enumerated, not when this is
        /// called.
        /// </summary>
        private IEnumerable<TextBox> GetOrderedTextBoxes()
        {
            return GetTextBoxes().OrderBy(item =>
            {
                int output;
                if (int.TryParse(item.Text, out output))
                {
                    return output;
                }

                // Empty and bad values are treated as 0
                item.Text = Properties.Resources.Empty;
                // Non-numeric text sorts last, after every number.
                return Double.PositiveInfinity;
            });
        }

        /// <summary>
        /// Ends the forced select-all window 200 ms after any click, so selections the user makes
        /// later are kept.
        /// </summary>
        public void OnWindowMouseUp(object sender, MouseButtonEventArgs e)
        {
            var timer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(200),
            };
 
            timer.Start();
            timer.Tick += (_sender, _args) =>
            {
                timer.Stop();
                _canForceSelectAll = false;
            };
        }

        /// <summary>
        /// A click elsewhere in the window commits the focused box and moves focus to its nearest
        /// focusable ancestor.
        /// </summary>
        public void OnWindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            bool detectedNonEditorDown = false;
            var editors = this.FindVisualChildren<TextBox>();
            foreach (TextBox editor in editors)
            {
                if (editor.IsFocused)
                {
                    detectedNonEditorDown = true;

                    // Finding a focused item… means the user has clicked out of it and on to something else
                    // Run an update on the DPI item
                    HandleUserInput(editor);
                    _focusedItemText = "";

                    // Find our parent and ourselves
                    FrameworkElement parent = (FrameworkElement)editor.Parent;
                    // Walks logical parents. If none is focusable, the scope's focused element is
                    // set to null.
                    while (parent != null && parent is IInputElement && !((IInputElement)parent).Focusable)
                    {
                        parent = (FrameworkElement)parent.Parent;
                    }

                    // Now set the focus on the parent, which will drop the focus from editor
                    FocusManager.SetFocusedElement(FocusManager.GetFocusScope(editor), parent);
                    break;
                }
            }

            if (detectedNonEditorDown)
            {
                // If we didn't lose focus an other way (by hitting a triggerable button), force it here
                // This can be removed once all buttons make the window lose focus
                Keyboard.ClearFocus();
            }
        }//End OnWindowMouseDown


        // Cached input profile model
        private Models.Profile _profileModel;

        // Profile dependency property, to allow for each instance to hold data and trigger updates
        public static DependencyProperty ProfileModelProperty
            = DependencyProperty.Register(
                  "ProfileModel", typeof(Models.Profile), typeof(DPIControl)
                , new PropertyMetadata(null, new PropertyChangedCallback(onProfileModelPropertyChanged)));
        /// <summary>
        /// Bound values go through the CLR setter so the cached model and ItemsSource are updated.
        /// </summary>
        private static void onProfileModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DPIControl).ProfileModel = (e.NewValue as Models.Profile);
        }

        // Cast the existing DP to an instance of a Profile model for consumption by this control
        public Models.Profile ProfileModel
        {
            get => GetValue(ProfileModelProperty) as Models.Profile;
            set
            {
                // The same instance is ignored, so the item source is not reset.
                if (value != _profileModel)
                {
                    // Need this for caching within the class, otherwise the data does not propogate through
                    SetValue(ProfileModelProperty, value);
                    _profileModel = value;

                    // Need to update the internal DProvider at this point
                    if (_profileModel is HIDProfile castProfile)
                    {
                        // Provide it's DPIs to work on by setting the downstream bound itemssource property
                        ItemsSource = castProfile.DPIs;
                    }
                }
            }
        }

        // OnItemsSourceChanged method triggered anytime the itemssource dependency property is changed with a new value
        private static void OnItemsSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is DPIControl owner)
            {
                owner.OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue);
            }
        }

        /// <summary>
        /// Itemssource dependency property that mirrors what a listbox exposes, which should enable us to
        /// directly bind the source list to the component, rather than relying on two-way binding through a 
        /// dependency property against a custom object
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DPIControl),
                new PropertyMetadata(OnItemsSourcePropertyChanged));

        // Getter and setter for the Observable CLR property
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Ensures that we recieve updates when the item source provider pushes an update through
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // Detaches from the old collection so it no longer holds a handler on this control.
            if (oldValue is INotifyCollectionChanged oldValueAsChanging)
            {
                oldValueAsChanging.CollectionChanged -= NewValueINotifyCollectionChanged_CollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newValueAsChanging)
            {
                newValueAsChanging.CollectionChanged += NewValueINotifyCollectionChanged_CollectionChanged;
            }
        }

        // Evaluating for reorder requirements --- never gets hit from the DPIModel
        private void NewValueINotifyCollectionChanged_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        // Storing the draggable status of this list
        public bool Draggable
        {
            get { return (bool)GetValue(DraggableProperty); }
            set { SetValue(DraggableProperty, value); }
        }
        public static readonly DependencyProperty DraggableProperty =
            DependencyProperty.Register("Draggable", typeof(bool), typeof(DPIControl),
                new PropertyMetadata(false));

        // Quick and dirty click forwarder
        private void OverlayIconEventForwarder(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fsender = sender as FrameworkElement;
            if (fsender == null)
            {
                return;
            }

            ContentPresenter gPresenter = fsender.FindParent<ContentPresenter>();
            if (gPresenter == null)
            {
                return;
            }

            TextBox textBox = gPresenter.FindVisualChild<TextBox>();
            if (textBox == null)
            {
                return;
            }

            // Re-raises the same event args on the box under the overlay icon, so clicks on the
            // icon act on that box.
            textBox.RaiseEvent(e);
        }

        private void OnOverlayIconRightClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fsender = sender as FrameworkElement;
            if (fsender == null)
            {
                return;
            }

            ContentPresenter gPresenter = fsender.FindParent<ContentPresenter>();
            if (gPresenter == null)
            {
                return;
            }

            TextBox textBox = gPresenter.FindVisualChild<TextBox>();
            if (textBox == null)
            {
                return;
            }

            // Opens the context menu of the box under the icon.
            textBox.ContextMenu.IsOpen = true;
        }
    }//End class DPIControl
}//End namespace
