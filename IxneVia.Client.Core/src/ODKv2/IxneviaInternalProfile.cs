/*
 * Exposes the signed-in user's profile to an extension page under the name "profile". Replies are
 * built from the injected LoginService and the user-consent timestamp held by LoginSession.
 * getCurrentUser and the profile-changed notification share BuildProfileObject, so both carry the
 * same shape: the native profile and encoded token when connected, or an error when not. The
 * login-action notification first asks LoginService for the current user and raises the event from
 * the delegate it supplies. LoginService events are subscribed when a page registers the matching
 * listener and detached in Dispose.
 */
using System;
using System.Collections.Generic;
using Ixnevia.Cef;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using Ixnevia.Login.Model;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.Managers.Login;
using IxneVia.Client.BL.Managers.Settings.Experiments;
using IxneVia.Client.CommonUtils.Logging;

using ODKv2API;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.BL.Interfaces.ODKv2;

namespace IxneVia.Client.Core.ODKv2
{
    public class IxneviaInternalProfile : ODKv2APILocalHelper, ODKv2API.IIxneviaInternalProfile
    {
        public event EventHandler onUserProfileChanged = delegate {};
        public event EventHandler onLogActionPerformed = delegate {};

        private readonly LoginService _loginService;

        public IxneviaInternalProfile(IWebBrowser i_BrowserView, IExtension extension, ODKv2APILocalHelper parent, 
            LoginService loginService) : base(i_BrowserView, extension, parent)
        {
            _loginService = loginService;
        }

        protected override string Name
        {
            get { return "profile"; }
        }

        /// <summary>
        /// An exception while building the profile becomes an error reply with only the exception
        /// message.
        /// </summary>
        public void getCurrentUser(JSFunctionDescriptor callback)
        { 
            try
            {
                var user = BuildProfileObject();
                callback.Invoke(user);
            }
            catch (Exception ex)
            {
                callback.Invoke(new { status = "error", error = ex.Message });
            }
        }

        /// <summary>
        /// Reads the stored A/B testing parameters, or starts from an empty dictionary when none
        /// can be read. It adds the name with a null value when enabling or removes it when
        /// disabling, then writes the whole dictionary back. Enabling a name already present, or
        /// disabling an absent one, leaves the dictionary as it was but still writes it and reports
        /// success.
        /// </summary>
        public void setExperimentEnabled(string name, bool isEnabled, JSFunctionDescriptor<ODKv2API.JSFunctionBaseResult> callback)
        {
            try
            {
                Dictionary<string, string> dict;
                if (!ExperimentsSetting.GetABTestingParamters(out dict))
                {
                    dict = new Dictionary<string, string>();
                }

                if (isEnabled && !dict.ContainsKey(name))
                {
                    dict.Add(name, null);
                }
                else if (!isEnabled && dict.ContainsKey(name))
                {
                    dict.Remove(name);
                }

                ExperimentsSetting.SetABTestingParamters(dict);
                callback.Invoke(new ODKv2API.JSFunctionBaseResult() {Success = true});
            }
            catch (Exception ex)
            {
                callback.Invoke(new ODKv2API.JSFunctionBaseResult(){ Success = false, Error = ex.Message });
            }
        }

        /// <summary>
        /// The reply is sent from the delegate handed to LoginService.Logout and carries the
        /// username that delegate receives.
        /// </summary>
        public void logout(JSFunctionDescriptor callback)
        {
            _loginService.Logout(true, delegate (string username)
            {
                callback.Invoke(new {status = "success", username = username});
            });
        }

        /// <summary>
        /// Only asks LoginService to refresh; nothing is returned to the page from this call.
        /// </summary>
        public void updateUserProfileFromServer()
        {
            _loginService.RefreshUserProfile();
        }

        /// <summary>
        /// Ignores the profile argument and rebuilds the payload from the service's current state.
        /// A failure is sent under the same event name with an error payload.
        /// </summary>
        private void OnUserProfileChanged(IxneviaUserProfile profile)
        {
            try
            {
                var user = BuildProfileObject();
                InvokeEvent("onUserProfileChanged", user);
            }
            catch (Exception ex)
            {
                InvokeEvent("onUserProfileChanged", new { status = "error", error = ex.Message });
            }
        }

        /// <summary>
        /// Both branches report status "success". A null current user is sent as userState
        /// "Offline" with an empty username; otherwise "Online" with the username, suspension flag
        /// and Uuid as hash.
        /// </summary>
        private void OnLogActionPerformed(string username)
        {
            _loginService.GetCurrentUser(delegate (IxneviaUserProfile result)
            {
                if (result == null)
                {                    
                    InvokeEvent("onLogActionPerformed", new { status = "success", userState = "Offline", username = "" }); 
                }
                else
                {
                    InvokeEvent("onLogActionPerformed", new { status = "success", userState = "Online", username = result.Username, suspended = result.Suspended, hash = result.Uuid });                    
                }
            }); 
        }

        private object BuildProfileObject()
        {
            var connected = _loginService.ConnectionStatus == eCSConnectionStatus.CONNECTION_STATUS_CONNECTED;
            var userProfile = _loginService.UserProfile;
            int acknowledgedTimestamp = LoginSession.Instance.UserConsentManager.GetCurrentUserAcknowledgedTimestamp();
            // A stored value of -1 becomes 0; any other value is scaled by 1000 in 64-bit
            // arithmetic before the cast, so 5 becomes 5000.
            ulong lastMulticastTimestampMs = (ulong)(acknowledgedTimestamp == -1 ? 0L : acknowledgedTimestamp * 1000L);
            object multicastInfo;
            // Connection status alone picks the branch; when connected, userProfile is
            // dereferenced for Native and EncodedToken.
            if (connected)
            {
                multicastInfo = new { status = "success", profile = userProfile.Native, encodedToken = userProfile.EncodedToken, lastMulticastTimestampMs };
            }
            else
            {
                multicastInfo = new { status = "error", error = "Not signed in", lastMulticastTimestampMs };
            }            
            return multicastInfo;
        }

        /// <summary>
        /// Each event name subscribes its own LoginService handler and removes it first, so
        /// repeated registration leaves one subscription.
        /// </summary>
        protected override void OnEventListenerAdded(string eventName)
        {
            if (eventName == "onUserProfileChanged")
            {
                _loginService.UserProfileChanged -= OnUserProfileChanged;
                _loginService.UserProfileChanged += OnUserProfileChanged;
            }

            if (eventName == "onLogActionPerformed")
            {
                _loginService.LogActionPerformed -= OnLogActionPerformed;
                _loginService.LogActionPerformed += OnLogActionPerformed;
            }

            base.OnEventListenerAdded(eventName);
        }

        /// <summary>
        /// Detaches both LoginService handlers, whether or not they were ever attached, before base
        /// disposal.
        /// </summary>
        public override void Dispose()
        {
            _loginService.UserProfileChanged -= OnUserProfileChanged;
            _loginService.LogActionPerformed -= OnLogActionPerformed;

            base.Dispose();
        }
    }
}
