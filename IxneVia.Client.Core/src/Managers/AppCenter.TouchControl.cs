using IxneVia.Client.BL;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The touch controls part of the application center: the view models of the touch-control
    /// guidance and trial timer follow the touch-control manager from the start, and open and
    /// close their windows as it asks.
    /// </summary>
    public partial class AppCenter
    {
        partial void startTouchControlWindows()
        {
            if (LoginSession.Instance.TCManager == null)
            {
                return;
            }

            ViewModelsManager viewModels = ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager;
            _ = viewModels.TCGuidanceVM;
            _ = viewModels.TCTrialTimerVM;
        }
    }
}
