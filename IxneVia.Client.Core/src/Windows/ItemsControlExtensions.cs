/*
 * Scrolls an item of an ItemsControl into view, waiting for its container to be generated when it
 * does not exist yet.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace IxneVia.Client.Core.Windows
{
    public static class ItemsControlExtensions
    {
        public static void BringItemIntoView(this ItemsControl itemsControl, object item)
        {
            var itemContainerGenerator = itemsControl.ItemContainerGenerator;
            if (!TryBringContainerIntoView(itemContainerGenerator, item))
            {
                // Item's container has not been generated yet, so let's wait until it has been
                EventHandler statusHandler = null;
                // The handler variable is declared as null first because a lambda cannot refer to
                // the variable in its own initializer, and the handler needs that reference to
                // unsubscribe itself.
                statusHandler = (sender, e) =>
                {
                    switch (itemContainerGenerator.Status)
                    {
                        // Once generation finishes, the bring-into-view is retried a single time;
                        // its result is not checked, and the handler is removed either way.
                        case GeneratorStatus.ContainersGenerated:
                            // Got it, let's bring it into view
                            TryBringContainerIntoView(itemContainerGenerator, item);
                            itemContainerGenerator.StatusChanged -= statusHandler;
                            break;

                        case GeneratorStatus.Error:
                            // Give up
                            itemContainerGenerator.StatusChanged -= statusHandler;
                            break;
                    }
                };
                itemContainerGenerator.StatusChanged += statusHandler;
            }
        }

        private static bool TryBringContainerIntoView(ItemContainerGenerator itemContainerGenerator, object item)
        {
            var container = itemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (container != null)
            {
                // The rectangle is in the container's own coordinates and starts at its bottom
                // edge, spans its full width and is 100 units tall; for a container 40 high, the
                // area from y 40 to y 140 is brought into view, which also reveals space below the
                // item.
                container.BringIntoView(new Rect(0, container.ActualHeight, container.ActualWidth, 100)); // << Given the height
                return true;
            }
            return false;
        }
    }
}
