using OnboardMemoryManager.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace OnboardMemoryManager.Components
{
    /// <summary>
    /// ComboBox with its own default style. The wheel scrolls the parent while the list is closed,
    /// and arrow keys move focus instead of changing the selection.
    /// </summary>
    public class ComboSelect : ComboBox
    {

        private ContentPresenter Presenter
        {
            get; set;
        }

        static ComboSelect()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboSelect), new FrameworkPropertyMetadata(typeof(ComboSelect)));
        }

        public ComboSelect() : base()
        {
            PreviewMouseWheel += previewMouseWheel;
        }

        /// <summary>
        /// While closed, the wheel event is marked handled so the selection does not change, and a
        /// new MouseWheel is raised on the logical parent, or the visual one when there is none, so
        /// the view around it can scroll. While open, the event is left alone so the list scrolls.
        /// </summary>
        static private void previewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                var combo = sender as ComboBox;
                if (combo != null && combo.IsDropDownOpen)
                {
                    return;
                }
                e.Handled = true;
                var wheelArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                wheelArgs.RoutedEvent = MouseWheelEvent;
                wheelArgs.Source = sender;
                var parent = (((Control)sender).Parent as UIElement) ?? (VisualTreeHelper.GetParent((Control)sender) as UIElement);
                parent.RaiseEvent(wheelArgs);
            }
        }

        /// <summary>
        /// Only Space or Enter with no item under the key reach the base handler.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            Action<FocusNavigationDirection> moveFocus = (focusDirection) =>
            {
                e.Handled = true;
                TraversalRequest request = new TraversalRequest(focusDirection);
                if (Keyboard.FocusedElement is UIElement element)
                {
                    element.MoveFocus(request);
                }
            };
            if (e.Key == Key.Down)
            {
                moveFocus(FocusNavigationDirection.Next);
            }
            else if (e.Key == Key.Up)
            {
                moveFocus(FocusNavigationDirection.Previous);
            }
            else if (e.Key == Key.Space || e.Key == Key.Enter)
            {
                // The first Space or Enter only opens the list.
                if (!IsDropDownOpen)
                {
                    // Handled, or the base key handler would see the open list and close it again.
                    e.Handled = true;
                    IsDropDownOpen = true;
                    return;
                }
                ComboBoxItem target = null;
                if (e.OriginalSource is ComboBoxItem)
                {
                    target = e.OriginalSource as ComboBoxItem;
                }
                else
                {
                    // The key may come from an element inside an item, so this walks up to the
                    // item itself.
                    target = ComponentTreeTraversers.FindParent<ComboBoxItem>(e.OriginalSource as DependencyObject);
                }

                if (target != null)
                {
                    e.Handled = true;
                    target.IsSelected = true;
                    IsDropDownOpen = false;
                    return;
                }
                base.OnPreviewKeyDown(e);
            }
        }
    }
}
