using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Managers
{
    public partial class AppCenter
    {
        partial void createTouchControlViewModels()
        {
            ViewModelsManager viewModels = ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager;
            _ = viewModels.TCGuidanceVM;
            _ = viewModels.TCTrialTimerVM;
        }
    }
}
