using IxneVia.Client.Core.Data;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The promo layer part of the application center.
    /// </summary>
    public partial class AppCenter
    {
        partial void startPromoLayer()
        {
            ApplicationDataManager.Instance.ApplicationModel.PromoLayerManager.Initialize();
        }
    }
}
