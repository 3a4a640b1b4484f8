using System.Windows;
using System.Windows.Media;

namespace Ixnevia.Cef
{
    /// <summary>
    /// Static Class holding tree operations helper methods
    /// </summary>
    public static class TreeHelper
    {
        /// <summary>
        /// This method is an alternative to WPF's
        /// <see cref="VisualTreeHelper.GetParent"/> method, which also
        /// supports content elements. Keep in mind that for content element,
        /// this method falls back to the logical tree of the element!
        /// </summary>
        /// <param name="child">The item to be processed.</param>
        /// <returns>The submitted item's parent, if available. Otherwise null.</returns>
        public static DependencyObject GetParentObject(this DependencyObject child)
        {
            if (child == null) return null;

            //handle content elements separately
            if (child is ContentElement contentElement)
            {
                var parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                // Content elements are not visuals, so VisualTreeHelper cannot be used for them.
                // The logical tree is the only fallback.
                return (contentElement as FrameworkContentElement)?.Parent;
            }

            if (child is FrameworkElement frameworkElement)
            {
                var parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }

            //also try searching for parent in visual tree
            return VisualTreeHelper.GetParent(child);
        }
    }
}
