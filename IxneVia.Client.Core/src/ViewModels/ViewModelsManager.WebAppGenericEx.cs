using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.ViewModels
{
    public partial class ViewModelsManager
    {
        public WindowWebAppGenericExViewModel WebAppGenericExVM(eWindowID i_WindowID) => getOrCreate(nameof(WebAppGenericExVM) + i_WindowID, () => new WindowWebAppGenericExViewModel(i_WindowID));
    }
}
