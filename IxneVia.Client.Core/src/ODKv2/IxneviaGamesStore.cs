/*
 * Exposes the games store to the browser page hosted in an IBrowserView as the "IxneviaGamesStore"
 * API object. Most calls are marshalled synchronously onto the browser view's dispatcher and
 * handed to a WindowMarketplaceViewModel, which SetViewModel must supply before those calls are
 * made. Giveaway queries, actions and key claims answer through a JavaScript callback as an object
 * whose type is "success" or "error". The constructor also subscribes to achievement storage, so
 * the page hears when a giveaway is completed.
 */
namespace IxneVia.Client.Core.ODKv2
{
    using System;
    using System.Windows;

    using Newtonsoft.Json;

    using IxneVia.BL.Interfaces;
    using IxneVia.BL.Interfaces.Enums;
    using IxneVia.BL.Interfaces.Service;
    using IxneVia.BL.Interfaces.Web;
    using IxneVia.Client.BL;
    using IxneVia.Client.BL.Achievements;
    using IxneVia.Client.BL.Actions;
    using IxneVia.Client.BL.BaseAdapters;
    using IxneVia.Client.BL.Framework.Settings;
    using IxneVia.Client.BL.ODKAdapters;
    using IxneVia.Client.CommonUtils;
    using IxneVia.Client.CommonUtils.Logging;
    using IxneVia.Client.CommonUtils.SharedFramework;
    using IxneVia.Client.Core.Actions;
    using IxneVia.Client.Core.Data;
    using IxneVia.Client.Core.Managers;
    using IxneVia.Client.Core.ViewModels;

    internal class IxneviaGamesStore : ODKv2APILocalHelper, ODKv2API.IIxneviaGamesStore
    {
        #region Class Variables


        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        private WindowMarketplaceViewModel m_WindowMarketplaceViewModel = null;
        #endregion

        public IxneviaGamesStore(IBrowserView i_BrowserView, string i_AppName) : base(i_BrowserView, i_AppName)
        {
            // Subscribed once per instance, so every stored extension record reaches
            // AchievementsManager_ExtensionDataStored for the life of the session's achievements
            // manager.
            LoginSession.Instance.AchievementsManager.ExtensionDataStored += AchievementsManager_ExtensionDataStored;
        }

        private void AchievementsManager_ExtensionDataStored(string i_UID)
        {
            
            var ext = AppCenter.Instance.ExtensionManager.GetExtension(i_UID);
            var giveaway = ext as ExtensionGiveaway;
            if (giveaway != null && giveaway.ProgressData != null && giveaway.ProgressData.Done)
            {
                this.InvokeEvent("OnGiveawayAchieved", new { id = i_UID });
            }
        }

        /// <summary>
        /// Must run before any API method that binds to m_WindowMarketplaceViewModel, because those
        /// methods build their delegate from this field when they are called.
        /// </summary>
        internal void SetViewModel(WindowMarketplaceViewModel i_WindowMarketplaceViewModel)
        {
            this.m_WindowMarketplaceViewModel = i_WindowMarketplaceViewModel;
        }

        #region ODKv2APILocalHelper
        /// <summary>
        /// The name under which the base helper identifies this API object.
        /// </summary>
        protected override string Name { get { return "IxneviaGamesStore"; } }
        #endregion
        /// <summary>
        /// The empty default handler keeps the delegate list non-null even when nothing subscribes.
        /// </summary>
        public event EventHandler OnGiveawayAchieved = (x, y) => { };
        #region ODK API
        public void GetInstalledGames()
        {
            // Dispatcher.Invoke blocks the caller until the view model has run on the browser
            // view's thread.
            BrowserView.Dispatcher.Invoke(new Action(m_WindowMarketplaceViewModel.GetInstalledGames));
        }

        public void AddGameDockButton(int i_GameClassID)
        {
            BrowserView.Dispatcher.Invoke(new Action<int>(m_WindowMarketplaceViewModel.AddGameDockButton), new object[] { i_GameClassID });
        }

        public void LaunchGame(int i_GameClassID)
        {
            BrowserView.Dispatcher.Invoke(new Action(() =>
            {
                // The game is launched through the application's shortcut manager, not the
                // marketplace view model, so this call works even before SetViewModel.
                ApplicationDataManager.Instance.ApplicationModel.GameShortcutsManager.LaunchGame(i_GameClassID, true, null);
            }));
        }

        public void ChatWithBuddy(string i_BuddyName)
        {
            BrowserView.Dispatcher.Invoke(new Action<string>(m_WindowMarketplaceViewModel.ChatWithBuddy), new object[] { i_BuddyName });
        }

        public void SetGamesStoreState(string i_StateId)
        {
            BrowserView.Dispatcher.Invoke(new Action<string>(m_WindowMarketplaceViewModel.SetGamesStoreState), new object[] { i_StateId });
        }


        public void GetDockedGameShortcuts()
        {
            BrowserView.Dispatcher.Invoke(new Action(m_WindowMarketplaceViewModel.GetDockedGameShortcuts));
        }


        public void OpenAddFriendsWindow()
        {
            BrowserView.Dispatcher.Invoke(new Action(m_WindowMarketplaceViewModel.OpenAddFriendsWindow));
        }

        public void OpenUrlInDefaultBrowser(string i_URL)
        {
            // Calls a static view-model method, so, like LaunchGame, it does not depend on
            // SetViewModel.
            BrowserView.Dispatcher.Invoke(new Action<string>(WindowMarketplaceViewModel.OpenUrlInDefaultBrowserCallbackFromJS), new object[] { i_URL });
        }

        public void OpenUrlInIxneviaBrowser(string i_URL, bool i_SuppressPromotions)
        {
            BrowserView.Dispatcher.Invoke(new Action(() =>
            {
                // The URL opens inside the application's own browser; the promotion suppression
                // flag is passed through from the page.
                new ActionBrowseToUri() { SupressPromotions = i_SuppressPromotions, URL = i_URL, OpenInDefaultOSBrowser = false }.InvokeManual();
            }));
        }
        public void SetInternetConnectionTimedout()
        {
            BrowserView.Dispatcher.Invoke(new Action(m_WindowMarketplaceViewModel.SetInternetConnectionTimedout));
        }

        public void GetGiveawayInfo(string i_UID, ODKv2API.JSFunctionDescriptor i_Callback)
        {
            Extension ext = AppCenter.Instance.ExtensionManager.GetExtension(i_UID);
            var giveaway = ext as ExtensionGiveaway;
            if (giveaway == null)
            {
                i_Callback.Invoke(new { type = "error", content = "giveaway with the given id not found." });
            }
            else
            {
                // The extension data is cast to GiveawaySettings, so a giveaway extension is
                // expected to carry settings of that type.
                var gaSettings = (GiveawaySettings)ext.ExtensionData.Data;

                var connectionState = LoginSession.Instance.IxneviaChatService.Model.ConnectionStatus;

                // Any status other than Connected answers at once with whatever progress data is
                // already held, which may be null.
                if (connectionState != eCSConnectionStatus.Connected)
                {
                    i_Callback.Invoke(new { type = "success", id = i_UID, metadata = gaSettings.Meta, progressData = giveaway.ProgressData, goals = gaSettings.Rules });
                }
                
                else
                {
                    // When connected, the reply waits until ODKv2 storage is ready. Progress is
                    // then loaded on the application's UI thread before the callback runs, so the
                    // page gets up-to-date progress.
                    LoginSession.Instance.ODKv2Manager.PerformWhenStorageReady(() =>
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                       {
                           giveaway.EnsureProgressDataLoaded();

                           i_Callback.Invoke(new
                           {
                               type = "success",
                               id = i_UID,
                               metadata = gaSettings.Meta,
                               progressData = giveaway.ProgressData,
                               goals = gaSettings.Rules
                           });
                       }));
                    });
                }
            }
        }

        /// <summary>
        /// The callback is optional. When it is given, it receives "success" only if the action
        /// reports a boolean true. Any other result, including a non-boolean, is reported as "could
        /// not execute action.".
        /// </summary>
        public void ExecuteAction(string i_ActionTypeName, object i_ActionData, ODKv2API.JSFunctionDescriptor i_Callback = null)
        {
            var action = LoginSession.Instance.ActionsManager.CreateAction(i_ActionTypeName, i_ActionData);

            if (action != null)
            {
                // BeginInvoke queues the action asynchronously, so this method returns before the
                // action runs. The action is executed with the source "marketplace" and a
                // completion delegate.
                Application.Current.Dispatcher.BeginInvoke((Action<string, Action<object>>)action.Execute, new object[]
                {
                    "marketplace", (Action<object>) ((x) =>
                    {
                        if (i_Callback != null)
                        {
                            if (x is bool && ((bool) x))
                            {
                                i_Callback.Invoke(new { type = "success" });
                            }
                            else
                            {
                                i_Callback.Invoke(new { type = "error", content = "could not execute action." });
                            }
                        }

                    })
                });
            }
            else
            {
                // Runs when ActionsManager returns null for the type name and data, for example an
                // unrecognised action type.
                if (i_Callback != null)
                {
                    i_Callback.Invoke(new { type = "error", content = "could not create action." });
                }
            }
        }

        public void ClaimGiveawayKey(string i_UID, ODKv2API.JSFunctionDescriptor i_Callback)
        {
            // The stored chat password is decrypted and sent as an MD5 hash, together with the
            // stored chat login, as query parameters.
            string pass = CommonUtils.SharedFramework.Utils.MD5HashUTF8(DESHelper.Decrypt(SettingsBL.StaticAccounts.Credentials_IxneviaChatEncryptedPassword.Value));
            string userID = SettingsBL.StaticAccounts.LoginUser_IxneviaChatService.Value;
            // The user ID and giveaway ID are URI-escaped, and a null value becomes an empty
            // string. For example, a UID of "a b" is sent as "a%20b".
            string url = $"http://tracking.example/store/ClaimGiveAway?UID={Uri.EscapeDataString(userID ?? string.Empty)}&Password={pass}&Giveaway_Id={Uri.EscapeDataString(i_UID ?? string.Empty)}";

            try
            {
                // The request is sent synchronously as a GET with an empty body, so this method
                // blocks until the server replies or the send fails.
                string ret = LoginSession.Instance.IxneviaService.ActualSend(url, string.Empty, API.APIMethod.Get, -1);

                // The server's JSON is passed to the page as a GiveawayKeyData object rather than
                // wrapped in a type/content object.
                GiveawayKeyData data = JsonConvert.DeserializeObject<GiveawayKeyData>(ret);
                i_Callback.Invoke(data);
            }
            catch (Exception ex)
            {
                // Any failure in sending, deserialising or the callback itself is logged here, and
                // the page is then sent a generic error object.
                s_Logger.HandleCatch(ex, "Error getting giveaway key from server.");
                i_Callback.Invoke(new { type = "error", content = "could not retrieve giveaway keys." });
            }
        }
        #endregion
    }
}
