/*
 * Google Talk entry in the multi-IM view. It supplies the GTalk style names, marketplace package
 * id and service id, and hands the base class the session-wide GTalk service. After the base class
 * reacts to a model state change, ShowGTalkSecondaryMessage is set true only while that service's
 * state is UserNameRequired, so a view can bind a secondary message to it.
 */
using System;
using System.Windows;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.GTalkAdapters;
using IxneVia.Client.BL.PurplizerAdapters;

namespace IxneVia.Client.Core.ViewModels
{
    public class IMGTalkViewModel : BaseIMPurplizerViewModel
    {
        protected override string IMViewStateControlStyleName
        {
            get { return "StyleIMControlIMViewStates_GTalk"; }
        }

        protected override string IMServiceToggableIconStyleName
        {
            get { return "StyleMultiIMToggableServiceIcon_GTalk"; }
        }

        public override string MarketPlacePackageID
        {
            get { return "GTalk"; }
        }

        /// <summary>
        /// Looked up on the LoginSession singleton on each access, not cached in this view model.
        /// </summary>
        private GTalkService GTalkService
        {
            get { return LoginSession.Instance.GTalkService; }
        }

        internal override PurplizerServiceBase PurplizerServiceBase
        {
            get
            {
                return GTalkService;
            }
        }

        public override eIMServiceID IMServiceID
        {
            get { return eIMServiceID.GTalk; }
        }

        public IMGTalkViewModel()
            : base()
        {

        }

        protected override void OnModelStateChanged()
        {
            // Base handling runs first, and the flag is recomputed from the current state on every
            // call, so leaving UserNameRequired clears it.
            base.OnModelStateChanged();

            ePurplizerServiceState modelState = this.PurplizerServiceBase.PurplizerServiceModel.State;
            switch (modelState)
            {
                case ePurplizerServiceState.UserNameRequired:
                    this.ShowGTalkSecondaryMessage = true;
                    break;
                default:
                    this.ShowGTalkSecondaryMessage = false;
                    break;
            }
        }

        private static readonly Type s_ThisType = typeof(IMGTalkViewModel);

        public bool ShowGTalkSecondaryMessage
        {
            get { return (bool)GetValue(ShowGTalkSecondaryMessageProperty); }
            set { SetValue(ShowGTalkSecondaryMessageProperty, value); }
        }
        public static readonly DependencyProperty ShowGTalkSecondaryMessageProperty =
            DependencyProperty.Register("ShowGTalkSecondaryMessage", typeof(bool), s_ThisType);
    }
}
