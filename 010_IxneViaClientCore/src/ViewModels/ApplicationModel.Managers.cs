using IxneVia.Client.Core.Managers;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The managers of the promo layer and of the bubblicons (unread counters); like the others,
    /// each is created once with the model.
    /// </summary>
    public partial class ApplicationModel
    {
        private readonly PromoLayerManager m_PromoLayerManager = new PromoLayerManager();
        private readonly BubbliconsManager m_BubbliconsManager = new BubbliconsManager();

        public PromoLayerManager PromoLayerManager
        {
            get { return m_PromoLayerManager; }
        }

        public BubbliconsManager BubbliconsManager
        {
            get { return m_BubbliconsManager; }
        }
    }
}
