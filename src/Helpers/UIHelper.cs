using System.Windows;
using System.Windows.Media;

namespace OnboardMemoryManager.Views.Controls
{
    /// <summary>
    /// Declared in the namespace mainwindow.xaml.cs imports for it.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// Returns the first visual descendant of type T whose Name is childName, depth-first in
        /// child order: a child's whole subtree is searched before its next sibling. Unlike
        /// ComponentTreeTraversers.FindVisualChildren, descent continues below a type match whose
        /// name differs. Returns null if nothing matches.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T match && (child as FrameworkElement)?.Name == childName)
                {
                    return match;
                }

                T childOfChild = FindChild<T>(child, childName);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }
    }
}
