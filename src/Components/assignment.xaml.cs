/*
 * Hosts a WPF user control for picking an assignment from a bindable list and for reporting
 * recording state to the window around it. Three dependency properties carry the list, the current
 * choice and whether recording is on. Each one's change callback feeds the new value back through
 * the matching CLR setter, so the setter's side effects run whether the value came from a binding
 * or from code. Those side effects are PropertyChanged notifications and, for recording, a lock or
 * unlock routed event raised from this control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using OnboardMemoryManager.Models;

namespace OnboardMemoryManager.Components
{
    public partial class Assignment : UserControl
    {
        /// <summary>
        /// Declared here for bindings that observe this control as a plain notifier; it is raised
        /// only from the CLR setters below.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Assignment()
        {
            InitializeComponent();
            // The handler attached here has an empty body, so loading has no effect yet.
            Loaded += onAssignmentLoaded;
        }

        private void onAssignmentLoaded(object sender, RoutedEventArgs e)
        {
            
        }

        public static DependencyProperty IsRecordingProperty = DependencyProperty.Register(
            "IsRecording", typeof(bool), typeof(Assignment), new PropertyMetadata(new PropertyChangedCallback(onIsRecordingChanged)));

        /// <summary>
        /// Binding updates call SetValue directly and skip the CLR setter, so re-entering the
        /// setter here makes its events fire on that path too; the nested SetValue stores an equal
        /// value, so this callback does not fire again.
        /// </summary>
        private static void onIsRecordingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => (d as Assignment).IsRecording = (bool)e.NewValue;
        public bool IsRecording
        {
            get => (bool)GetValue(IsRecordingProperty);
            set {
                SetValue(IsRecordingProperty, value);

                // The lock and unlock events come from MainWindow and use this control as their
                // source; which elements receive them depends on how those events are routed.
                if (value)
                    this.RaiseEvent(new RoutedEventArgs(MainWindow.OnInterfaceShouldLockEvent));
                else
                    this.RaiseEvent(new RoutedEventArgs(MainWindow.OnInterfaceShouldUnlockEvent));
            }
        }

        public static DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(System.Collections.IEnumerable), typeof(Assignment), new PropertyMetadata(new PropertyChangedCallback(onItemSourceChanged)));

        private static void onItemSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => (d as Assignment).ItemsSource = (System.Collections.IEnumerable)e.NewValue;
        public System.Collections.IEnumerable ItemsSource
        {
            get => (System.Collections.IEnumerable)GetValue(ItemsSourceProperty);
            set {
                SetValue(ItemsSourceProperty, value);
                // This notification is raised only when the setter runs, which the change callback
                // ensures for binding updates as well.
                OnPropertyChanged("ItemsSource");
            }
        }

        public static DependencyProperty SelectedValueProperty = DependencyProperty.Register(
            "SelectedValue", typeof(object), typeof(Assignment), new PropertyMetadata(new PropertyChangedCallback(onSelectedValueChanged)));

        private static void onSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => (d as Assignment).SelectedValue = e.NewValue;
        public object SelectedValue
        {
            get => GetValue(SelectedValueProperty);
            set {
                SetValue(SelectedValueProperty, value);
                // A Title notification goes out alongside SelectedValue, so any binding on Title
                // re-reads it whenever the selection changes.
                OnPropertyChanged("Title");
                OnPropertyChanged("SelectedValue");
            }
        }

        public Boolean StandardKeyPopulated
        {
            get
            {
                // True only for an HIDAction that remaps the button to a standard key with a
                // nonzero key code; a null selection or any other type yields false.
                if (SelectedValue is HIDAction hidAction
                   && hidAction.Macro.button_behavior == logi.hidppio.Feature8100.BUTTON_BEHAVIOR.REMAPPING
                   && hidAction.Macro.remapping_opcode == logi.hidppio.Feature8100.REMAPPING_OPCODES.MAPPED_TO_STANDARD_KEY
                   && hidAction.Macro.key_code != 0)
                {
                    return true;
                }

                return false;
            }
        }
    }
}
