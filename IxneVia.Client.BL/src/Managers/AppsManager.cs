/*
 * Keeps the list of installed apps that a caller hands in, and records which apps the current user
 * has redeemed by code. Redeeming goes from the service call to StoreRedeemResult, which updates
 * or adds an ODKRedeemedSettings entry keyed by app id and user name, starts a settings save and
 * raises AppRedeemed. IsAppRedeemed later trusts an entry only when its authorization key verifies
 * against a string built from the lowercased OW_Name, the lowercased user name and the app id.
 * RedeemCodeAsync splits the same path over the action queue: the service call is registered as an
 * async action, and the storing and callback follow as a sync action.
 */
using System;
using System.Linq;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Framework.Logging;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Marketplace;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.BL.Interfaces.Service;
using eRedeemResultStatus = IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Marketplace.eRedeemResultStatus;

namespace IxneVia.Client.BL.Managers
{
    public class AppsManager
    {
        /// <summary>
        /// Used only by RedeemCodeAsync, to separate the blocking service call from the step that
        /// changes settings and runs the callback.
        /// </summary>
        private ActionQueue m_Actions;
        public delegate void AppRedeemedEventHandler(string i_AppId);
        public event AppRedeemedEventHandler AppRedeemed;
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>The installed apps as the store last listed them.</summary>
        private LocalAppData[] m_LocalApps = new LocalAppData[0];

        public static AppsManager Instance => LoginSession.Instance.AppsManager;

        /// <summary>
        /// Stores the array reference as given. A null argument makes the LINQ search in GetAppData
        /// throw.
        /// </summary>
        public void SetLocalApps(LocalAppData[] i_LocalApps)
        {
            m_LocalApps = i_LocalApps;
        }

        public LocalAppData[] GetLocalAppsData()
        {
            return m_LocalApps;
        }

        /// <summary>The listed app with that id, null when it is not listed.</summary>
        public LocalAppData GetAppData(string i_AppId)
        {
            // The id is compared with ordinal, case-sensitive equality, and the first match wins.
            return m_LocalApps.FirstOrDefault(app => app.UID == i_AppId);
        }

        public AppsManager(ISynchronizationContext i_SyncContext)
        {
            m_Actions = new ActionQueue(i_SyncContext, typeof(TCManager).Name);

            // Exceptions that the queue's dispatcher reports from registered actions are logged
            // here.
            m_Actions.ThreadDispatcherUnhandledException += (s, e) =>
            {
                s_Logger.LogError("Error occured: " + e.Exception.ToLongString());
            };
        }

        /// <summary>
        /// Returns true only when a stored entry exists for this app and user and its key passes
        /// signature verification. For example, OW_Name "Demo", user "Bob" and app "a1" give the
        /// string "demo bob a1". The app id is not lowercased.
        /// </summary>
        public bool IsAppRedeemed(string i_AppId)
        {
            string username = LoginSession.Instance.IxneviaService.IxneviaUserName.ToLower();
            string appName = (string)SettingsBL.StaticGeneral.OW_Name;
            appName = appName.ToLower();

            string hashToVerifyAgainst = appName + " " + username + " " + i_AppId;

            // App id and user are both matched ignoring case, so entries that differ only in case
            // count as the same entry.
            ODKRedeemedSettings odkRedeemed = SettingsBL.StaticODK.RedeemedApps.Value.FirstOrDefault(x => x.AppID.Equals(i_AppId, StringComparison.InvariantCultureIgnoreCase) && x.RedeemedByUser.Equals(username, StringComparison.InvariantCultureIgnoreCase));

            if (odkRedeemed == null)
            {				
                return false;
            }
            return IxneVia.Client.CommonUtils.SharedFramework.Utils.VerifySigning(hashToVerifyAgainst, odkRedeemed.AuthorizationKey);
        }

        /// <summary>
        /// Returns the user name as it was saved, which can differ in case from the current login
        /// name, or null when the app is not verified as redeemed.
        /// </summary>
        public string RedeemedByUser(string i_AppId)
        {
            if (IsAppRedeemed(i_AppId))
            {
                return SettingsBL.StaticODK.RedeemedApps.Value.FirstOrDefault(x => x.AppID.Equals(i_AppId, StringComparison.InvariantCultureIgnoreCase) && x.RedeemedByUser.Equals(LoginSession.Instance.IxneviaService.IxneviaUserName, StringComparison.InvariantCultureIgnoreCase)).RedeemedByUser;
            }
            return null;
        }

        /// <summary>
        /// Runs the service call on the caller's thread and returns its result whether or not the
        /// redemption succeeded.
        /// </summary>
        public dtoRedeemAppResult RedeemCode(string i_Code)
        {
            dtoRedeemAppResult redeemResult = LoginSession.Instance.IxneviaService.GetRedeemCodeResult(i_Code);
            StoreRedeemResult(redeemResult);
            return redeemResult;
        }

        /// <summary>
        /// Stores nothing and raises no event unless the API call succeeded and the redeem status
        /// is SUCCESS. An existing entry for the same app and user has its key replaced, so each
        /// app and user pair keeps one entry.
        /// </summary>
        private void StoreRedeemResult(dtoRedeemAppResult redeemResult)
        {
            if (redeemResult.Result == IxneVia.Client.API.eAPIResult.Success && redeemResult.Status == eRedeemResultStatus.SUCCESS)
            {
                ODKRedeemedSettings redeemedSettings = SettingsBL.StaticODK.RedeemedApps.Value.FirstOrDefault(x => x.AppID.Equals(redeemResult.AppID, StringComparison.InvariantCultureIgnoreCase) && x.RedeemedByUser.Equals(LoginSession.Instance.IxneviaService.IxneviaUserName, StringComparison.InvariantCultureIgnoreCase));

                if (redeemedSettings != null)
                {
                    redeemedSettings.AuthorizationKey = redeemResult.AuthorizationKey;
                    // Rewrites the stored name in the current login's casing.
                    redeemedSettings.RedeemedByUser = LoginSession.Instance.IxneviaService.IxneviaUserName;
                    // SaveAsync is not awaited, so the method returns before the save completes.
                    SettingsBL.StaticODK.SaveAsync();
                }
                else
                {
                    redeemedSettings = new ODKRedeemedSettings();
                    redeemedSettings.AuthorizationKey = redeemResult.AuthorizationKey;
                    redeemedSettings.AppID = redeemResult.AppID;
                    redeemedSettings.RedeemedByUser = LoginSession.Instance.IxneviaService.IxneviaUserName;

                    SettingsBL.StaticODK.RedeemedApps.Value.Add(redeemedSettings);
                    SettingsBL.StaticODK.SaveAsync();
                }

                // Raised after the in-memory list is updated, so handlers that call IsAppRedeemed
                // see the new entry.
                if (AppRedeemed != null)
                {
                    AppRedeemed(redeemResult.AppID);
                }		
            }
        }

        /// <summary>
        /// The callback receives the result after it has been stored, including on failure, when
        /// nothing is stored.
        /// </summary>
        public void RedeemCodeAsync(string i_Code, Action<dtoRedeemAppResult> i_Callback)
        {
            m_Actions.RegisterAsyncAction(() =>
            {
                dtoRedeemAppResult redeemResult = LoginSession.Instance.IxneviaService.GetRedeemCodeResult(i_Code);

                m_Actions.RegisterSyncAction(() =>
                {
                    StoreRedeemResult(redeemResult);
                    i_Callback(redeemResult);
                });
            });
        }
    }
}
