/*
 * Links a marketplace web page to a WPF view model. Script calls to install and uninstall run the
 * view model's install command, for its selected add-on, on the browser view's dispatcher. Two
 * properties send values to the base helper's SetProperty, and one of them reads the touch-support
 * state live.
 */
namespace IxneVia.Client.Core.ODKv2
{
    using System;

    using CEFBrowserView;

    using IxneVia.BL.Interfaces.Web;
    using IxneVia.Client.BL.Managers;
    using IxneVia.Client.Core.ViewModels;

    internal class IxneviaMarketplace : ODKv2APILocalHelper, ODKv2API.IIxneviaMarketplace
    {

        #region Class Variables

        private WindowMarketplaceViewModel m_WindowMarketplaceViewModel;


        #endregion

        public IxneviaMarketplace(IBrowserView i_BrowserView, string i_AppTitle) : base(i_BrowserView, i_AppTitle) { }

        /// <summary>
        /// Must be called before install or uninstall, because until then the field is null and the
        /// dispatched lambda throws a NullReferenceException on the UI thread.
        /// </summary>
        internal void SetViewModel(WindowMarketplaceViewModel i_WindowMarketplaceViewModel)
        {
            m_WindowMarketplaceViewModel = i_WindowMarketplaceViewModel;
        }

        #region ODKv2APILocalHelper
        protected override string Name { get { return "_IxneviaMarketplace"; } }
        #endregion

        #region ODK API
        public void install()
        {
            // The command receives a two-element array, with the selected add-on view model first
            // and null second.
            BrowserView.Dispatcher.Invoke(new Action(() => m_WindowMarketplaceViewModel.CommandAddOnButtonInstallClicked.Execute(new object[] {
                m_WindowMarketplaceViewModel.SelectedAddOnViewModel, null
            })));
        }
         
        public void uninstall()
        {
            BrowserView.Dispatcher.Invoke(new Action(() => m_WindowMarketplaceViewModel.CommandAddOnButtonInstallClicked.Execute(new object[]{
                m_WindowMarketplaceViewModel.SelectedAddOnViewModel, null
            })));
        }

        public string widgetState { get { return string.Empty; } set { SetProperty("widgetState", value); } }
        public bool IsTouchSupported
        {
            // The getter ignores any value set through the setter and asks TCManager again on
            // every read.
            get { return TCManager.DoesSystemSupportTC(); }
            set { SetProperty("IsTouchSupported", value); }
        }
        #endregion

    }
}
