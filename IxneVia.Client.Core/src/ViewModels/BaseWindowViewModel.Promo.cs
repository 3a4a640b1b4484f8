using System;
using System.Windows;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Data;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The promo layer area of a window: the promo layer manager may show a message in it once
    /// the window says its view area is ready.
    /// </summary>
    public partial class BaseWindowViewModel : IPromoLayerViewAreaVM
    {
        public static readonly DependencyProperty PromoLayerMessageVMProperty = DependencyProperty.Register("PromoLayerMessageVM", typeof(PromoLayerMessageViewModel), typeof(BaseWindowViewModel));

        public PromoLayerMessageViewModel PromoLayerMessageVM
        {
            get { return (PromoLayerMessageViewModel)GetValue(PromoLayerMessageVMProperty); }
            set { SetValue(PromoLayerMessageVMProperty, value); }
        }

        /// <summary>
        /// The application's promo layer manager, which decides what shows in the view area.
        /// </summary>
        protected PromoLayerManager PromoLayerManager
        {
            get { return ApplicationDataManager.Instance.ApplicationModel.PromoLayerManager; }
        }

        /// <summary>
        /// Whether a promo message still covers the view area.
        /// </summary>
        public bool IsBlockingLayerActive
        {
            get { return PromoLayerMessageVM != null; }
        }

        /// <summary>
        /// The window's view area is ready: the promo layer manager decides whether a message shows
        /// in it.
        /// </summary>
        public virtual void PromoViewAreaReady(ePromoLayerViewTargetType i_ViewTarget, string i_WindowName)
        {
            PromoLayerMessageVM = PromoLayerManager.PromoViewAreaReady(i_ViewTarget, i_WindowName, this);
        }

        public virtual void DismissPromoViewArea()
        {
            PromoLayerMessageVM = null;
        }

        /// <summary>
        /// The view area closed while a message showed and the user did not interact with it:
        /// the message leaves the area.
        /// </summary>
        public virtual void NotifyPromoTargetViewAreaClosedWithoutInteraction()
        {
            PromoLayerMessageVM = null;
        }

        partial void onViewAreaClosing()
        {
            if (PromoLayerMessageVM != null)
            {
                NotifyPromoTargetViewAreaClosedWithoutInteraction();
            }
        }
    }
}
