using OnboardMemoryManager.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using logi.hidppio;

namespace OnboardMemoryManager.Components
{
    /// <summary>
    /// The Assignments ComboBox has custom items, usually showing 3 vertically-aligned pieces of information for
    /// each different user action: mouse action, standard key/action, and... optional note. Items of different types
    /// (e.g.: divider) will be identified and marked accordingly.
    /// </summary>
    public class AssignmentsDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Checked in order: separator, standard-key remap, any other action. Any other item, or a
        /// container that is not a FrameworkElement, gets null and falls back to the default
        /// presentation.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(container is FrameworkElement element))
                return null;

            // First, we need to determine whether we are currently measuring the within the default object
            // drawn for the combo box, or the item selector for the drop down.
            DependencyObject parent = container;
            while (parent != null)
            {
                if (parent is ComboBoxItem || parent is ComboBox )
                {
                    break;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }

            if (item is ComboSelectItemSeparator)
            {
                // FindResource throws if no template with this key is reachable from the
                // container.
                return element.FindResource("AssignmentsDividerTemplate") as DataTemplate;
            }
            else if (item is HIDAction || item is Models.Action)
            {
                // The key code is not checked here, so a standard-key remap with key code 0 still
                // gets the standard-key template, even though StandardKeyPopulated reports false
                // for it.
                if (item is HIDAction hidAction
                 && hidAction.Macro.button_behavior == logi.hidppio.Feature8100.BUTTON_BEHAVIOR.REMAPPING
                   && hidAction.Macro.remapping_opcode == logi.hidppio.Feature8100.REMAPPING_OPCODES.MAPPED_TO_STANDARD_KEY)
                {
                    return element.FindResource("AssignmentHIDActionStandardKeyTemplate") as DataTemplate;
                }

                return element.FindResource("AssignmentsHidActionTemplate") as DataTemplate;
            }
            return null; // fallback
        }
    }
}
