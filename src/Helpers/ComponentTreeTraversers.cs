/*
 * Extension methods that search the WPF visual tree through VisualTreeHelper, using recursion. One
 * searches upward for the nearest ancestor of a type; the others search downward for descendants
 * of a type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace OnboardMemoryManager.Helpers
{
    public static class ComponentTreeTraversers
    {
        /// <summary>
        /// The search starts from the parent, so child itself is never returned even if it is a T.
        /// Returns null once the root is passed.
        /// </summary>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            // Get parent item.
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            // We've reached the end of the tree.
            if (parentObject == null)
            {
                return null;
            }

            // Check if the parent matches the type we're looking for.
            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }

            return FindParent<T>(parentObject);
        }

        /// <summary>
        /// Searches depth-first in child order. A match is collected but not searched further, so a
        /// T nested inside another T is left out.
        /// </summary>
        public static List<childItem> FindVisualChildren<childItem>(this DependencyObject obj) where childItem : DependencyObject
        {
            List<childItem> retVal = new List<childItem>();

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem)
                {
                    retVal.Add((childItem)child);
                }
                else
                {
                    List<childItem> childOfChild = FindVisualChildren<childItem>(child);
                    // Concat plus ToList builds a new list each time a subtree's results are
                    // merged.
                    retVal = retVal.Concat(childOfChild).ToList<childItem>();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Searches pre-order depth-first, so a match deep in an earlier branch wins over a direct
        /// child that comes later. Returns null when nothing matches.
        /// </summary>
        public static childItem FindVisualChild<childItem>(this DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }
            return null;
        }
    }
}
