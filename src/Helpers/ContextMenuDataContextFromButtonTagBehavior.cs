/*
 * Attached property that, once set true on a button, makes each click copy the button's HIDProfile
 * Tag into its ContextMenu's DataContext.
 */
using OnboardMemoryManager.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace OnboardMemoryManager.Helpers
{
    public static class ContextMenuDataContextFromButtonTagBehavior
    {
        /// <summary>
        /// Defaults to false; each change runs OnEnableChanged.
        /// </summary>
        public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached(
            "Enable", typeof(bool), typeof(ContextMenuDataContextFromButtonTagBehavior), new PropertyMetadata(false, OnEnableChanged));

        public static bool GetEnable(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableProperty);
        }

        public static void SetEnable(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableProperty, value);
        }

        private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Elements other than ButtonBase ignore the property.
            ButtonBase button = d as ButtonBase;
            if (button == null)
            {
                return;
            }

            // Removing the handler before adding it keeps a single handler even if Enable is set
            // true repeatedly.
            if (((bool)e.NewValue))
            {
                button.Click -= Button_Click;
                button.Click += Button_Click;
            }
            else
            {
                button.Click -= Button_Click;
            }
        }

        private static void Button_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;

            // Nothing changes if there is no menu or the Tag is not an HIDProfile, so the menu
            // keeps its previous DataContext.
            if (button?.ContextMenu != null && button.Tag != null)
            {
                HIDProfile hidProfile = button.Tag as HIDProfile;

                if (hidProfile != null)
                {
                    button.ContextMenu.DataContext = hidProfile;
                }
            }
        }
    }
}
