using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// The item container of the popup-free context menu; items that are not already one are
    /// wrapped in one, and sub-items nest in the same kind.
    /// </summary>
    public class MenuItemNestable : MenuItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MenuItemNestable();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MenuItemNestable;
        }
    }
}
