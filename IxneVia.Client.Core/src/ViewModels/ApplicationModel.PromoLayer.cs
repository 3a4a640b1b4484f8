namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The manager of the promo layer; like the others, it is created once with the model.
    /// </summary>
    public partial class ApplicationModel
    {
        private readonly PromoLayerManager m_PromoLayerManager = new PromoLayerManager();

        public PromoLayerManager PromoLayerManager
        {
            get { return m_PromoLayerManager; }
        }
    }
}
