/*
 * Holds one instance each of the dock-buttons, game-shortcuts, view-models and marketplace
 * managers, created by the field initializers when an ApplicationModel is constructed. The
 * properties only hand those fields back, so every caller reading the same ApplicationModel shares
 * the same manager objects. No setters exist in this part of the class.
 */
using System.Windows;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.Core.Managers;

namespace IxneVia.Client.Core.ViewModels
{
    public partial class ApplicationModel : DependencyObject
    {
        /// <summary>
        /// The body is empty; the manager fields below are already built by their initializers
        /// before it runs.
        /// </summary>
        public ApplicationModel()
        {
        }

        public DockButtonsManager DockButtonsManager
        {
            get
            {
                return m_DockButtonsManager;
            }
        }
        public GameShortcutsManager GameShortcutsManager
        {
            get
            {
                return m_GameShortcutsManager;
            }
        }

        public ViewModelsManager ViewModelsManager
        {
            get
            {
                return m_ViewModelsManager;
            }
        }

        public IxneVia.Client.Core.MarketPlaceLegacy.IMarketplaceManager MarketplaceManager
        {
            get
            {
                return m_MarketplaceManager;
            }
        }

        #region Members
        private DockButtonsManager m_DockButtonsManager = new DockButtonsManager();
        private GameShortcutsManager m_GameShortcutsManager = new GameShortcutsManager();
        private ViewModelsManager m_ViewModelsManager = new ViewModelsManager();
        /// <summary>
        /// Declared as the marketplace interface, but the instance is the concrete
        /// MarketplaceManager from the WindowMarketplaceViewModels namespace.
        /// </summary>
        private IxneVia.Client.Core.MarketPlaceLegacy.IMarketplaceManager m_MarketplaceManager = new IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.MarketplaceManager();

        #endregion //Members
    }
}
