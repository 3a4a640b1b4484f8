using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace IxneVia.Client.Core.Utils
{
    /// <summary>
    /// Walks the WPF element trees: up to an ancestor of a type (through content elements'
    /// logical parents as well), and down to all visual descendants of a type.
    /// </summary>
    public static class TreeHelper
    {
        /// <summary>
        /// The nearest ancestor of the element that is a T, or null.
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject i_Child) where T : DependencyObject
        {
            DependencyObject parent = getParent(i_Child);
            while (parent != null && !(parent is T))
            {
                parent = getParent(parent);
            }

            return parent as T;
        }

        /// <summary>
        /// All visual descendants of the element that are a T, depth first.
        /// </summary>
        public static List<T> GetVisualChildCollection<T>(this DependencyObject i_Parent) where T : Visual
        {
            List<T> children = new List<T>();
            addVisualChildren(i_Parent, children);
            return children;
        }

        private static void addVisualChildren<T>(DependencyObject i_Parent, List<T> io_Children) where T : Visual
        {
            int count = VisualTreeHelper.GetChildrenCount(i_Parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(i_Parent, i);
                if (child is T found)
                {
                    io_Children.Add(found);
                }

                addVisualChildren(child, io_Children);
            }
        }

        private static DependencyObject getParent(DependencyObject i_Child)
        {
            if (i_Child == null)
            {
                return null;
            }

            if (i_Child is ContentElement contentElement)
            {
                return ContentOperations.GetParent(contentElement) ?? (contentElement as FrameworkContentElement)?.Parent;
            }

            return VisualTreeHelper.GetParent(i_Child) ?? (i_Child as FrameworkElement)?.Parent;
        }
    }
}
