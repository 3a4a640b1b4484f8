/*
 * Passes two script calls from a promotion page straight to the PromoLayerMessageViewModel given
 * at construction. One carries a yes/no reaction and the other a content-ready signal. Neither
 * call is marshalled, so both run on whatever thread the bridge calls them on.
 */
namespace IxneVia.Client.Core.ODKv2
{
    using CEFBrowserView;

    using IxneVia.BL.Interfaces.Web;
    using IxneVia.Client.Core.Actions;
    using IxneVia.Client.Core.ViewModels;

    internal class IxneviaPromotions : ODKv2APILocalHelper, ODKv2API.IIxneviaPromotions
    {
        #region Class Variables
        private PromoLayerMessageViewModel mPromoLayerViewModel;
        #endregion

        /// <summary>
        /// The view model is required, because with null both API methods throw a
        /// NullReferenceException.
        /// </summary>
        public IxneviaPromotions(IBrowserView i_BrowserView, string i_AppTitle, PromoLayerMessageViewModel i_promoViewModel)
            : base(i_BrowserView, i_AppTitle)
        {
            mPromoLayerViewModel = i_promoViewModel;
        }

        #region ODKv2APILocalHelper
        protected override string Name { get { return "IxneviaPromotions"; } }
        #endregion

        #region ODK API
        public void PromotionReaction(bool reaction)
        {
            mPromoLayerViewModel.PromotionReaction(reaction);
        }
        public void NotifyContentReady()
        {
            mPromoLayerViewModel.NotifyContentReady();
        }
        #endregion
    }
}
