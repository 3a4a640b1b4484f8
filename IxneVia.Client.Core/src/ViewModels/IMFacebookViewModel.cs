/*
 * Facebook chat entry in the multi-IM view. It supplies the Facebook style names, marketplace
 * package id and service id, and hands the base class the session-wide Facebook chat service as
 * its service. After the base class reacts to a model state change, it turns
 * ShowFacebookUsernameMessage on only while that service's state is UserNameRequired, so a view
 * can bind a prompt to it.
 */
using System;
using System.Windows;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.FacebookChatAdapters;
using IxneVia.Client.BL.PurplizerAdapters;

namespace IxneVia.Client.Core.ViewModels
{
    public class IMFacebookViewModel : BaseIMPurplizerViewModel
    {
        protected override string IMViewStateControlStyleName
        {
            get { return "StyleIMControlIMViewStates_Facebook"; }
        }

        protected override string IMServiceToggableIconStyleName
        {
            get { return "StyleMultiIMToggableServiceIcon_Facebook"; }
        }

        public override string MarketPlacePackageID
        {
            get { return "FacebookChat"; }
        }

        /// <summary>
        /// Read from the LoginSession singleton on each access rather than held in a field of this
        /// view model.
        /// </summary>
        private FacebookChatService FacebookChatService
        {
            get { return LoginSession.Instance.FacebookChatService; }
        }

        internal override PurplizerServiceBase PurplizerServiceBase
        {
            get
            {
                return FacebookChatService;
            }
        }

        public override eIMServiceID IMServiceID
        {
            get { return eIMServiceID.Facebook; }
        }

        public IMFacebookViewModel()
            : base()
        {

        }

        protected override void OnModelStateChanged()
        {
            // Base handling runs first. The flag is then recomputed from the current model state
            // on every call, so moving to any other state clears it again.
            base.OnModelStateChanged();

            ePurplizerServiceState modelState = this.PurplizerServiceBase.PurplizerServiceModel.State;
            switch (modelState)
            {
                case ePurplizerServiceState.UserNameRequired:
                    this.ShowFacebookUsernameMessage = true;
                    break;
                default:
                    this.ShowFacebookUsernameMessage = false;
                    break;
            }
        }

        private static readonly Type s_ThisType = typeof(IMFacebookViewModel);

        public bool ShowFacebookUsernameMessage
        {
            get { return (bool)GetValue(ShowFacebookUsernameMessageProperty); }
            set { SetValue(ShowFacebookUsernameMessageProperty, value); }
        }
        public static readonly DependencyProperty ShowFacebookUsernameMessageProperty =
            DependencyProperty.Register("ShowFacebookUsernameMessage", typeof(bool), s_ThisType);
    }
}
