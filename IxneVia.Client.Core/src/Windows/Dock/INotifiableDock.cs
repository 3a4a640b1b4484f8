/*
 * Contract that exposes settable dock display flags, the current notification view model and a way
 * to show the dock.
 */
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Windows.Dock
{
    public interface INotifiableDock
    {
        bool IsWindowRegionAlwaysFull { get; set; }
        bool IsDockKeptOpenInRegularState { get; set; }
        bool IsHoldingExpandedStateWhenMouseIsFarFromDock { get; set; }
        NotificationViewModel CurrentNotificationViewModel { get; }
        void ShowDock();
    }
}
