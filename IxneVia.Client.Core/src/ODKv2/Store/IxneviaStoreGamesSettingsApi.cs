/*
 * Exposes per-game settings to a hosted web page under the name "gamesSettings". Every call is
 * forwarded unchanged to a static async method of StoreApiGamesSettingsHandler. The reads and
 * setAppAutoLaunch pass the JavaScript callback through. The overlay and FPS setters take no
 * callback, so the page gets no result from them.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.Service.Store;
using IxneVia.Client.BL;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.ODKv2.Store.Handlers;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using Ixnevia.Login;
using ODKv2API;
using System;

namespace IxneVia.Client.Core.ODKv2.Store
{
    class IxneviaStoreGamesSettingsApi : ODKv2APILocalHelper, IStoreGamesSettingsApi
    {
        public IxneviaStoreGamesSettingsApi(IWebBrowser i_BrowserView, IExtension extension, ODKv2APILocalHelper parent)
            : base(i_BrowserView, extension, parent)
        {
        }
        #region Override

        protected override string Name
        {
            get
            {
                return "gamesSettings";
            }
        }

        #endregion

        #region Public Methods

        public event EventHandler onGameSettingsModified;
        /// <summary>
        /// Nothing is returned to the page here, and any result reaches it only through the
        /// callback that is passed along.
        /// </summary>
        public void getAll(JSFunctionDescriptor callback)
        {
            StoreApiGamesSettingsHandler.GetAllGamesSettingsAsync(callback);
        }

        public void getGame(int gameClassId, JSFunctionDescriptor callback)
        {
            StoreApiGamesSettingsHandler.GetGameSettingsAsync(gameClassId, callback);
        }

        public void getHotkey(string featureId, JSFunctionDescriptor callback)
        {
            // featureId is passed through as given, with no check here for null or empty values.
            StoreApiGamesSettingsHandler.GetHotkeyAsync(featureId, callback);
        }

        public void setOverlay(int gameClassId, bool enabled)
        {
            // No callback is taken, so the page cannot learn whether the overlay change succeeded.
            StoreApiGamesSettingsHandler.SetOverlayAsync(gameClassId, enabled);
        }

        public void setAppAutoLaunch(int gameClassId, string extensionId, bool enabled, JSFunctionDescriptor callback)
        {
            // Unlike the other setters, this one forwards a callback, which lets the page see the
            // outcome for the given extension and game.
            StoreApiGamesSettingsHandler.SetAppAutoLaunchAsync(gameClassId, extensionId, enabled, callback);
        }

        public void setFPSEnabled(int gameClassId, bool enabled)
        {
            StoreApiGamesSettingsHandler.SetFPSEnabledAsync(gameClassId, enabled);
        }

        public void setFPSLocation(int gameClassId, eIndicationPosition location)
        {
            // The location value is forwarded without any range check.
            StoreApiGamesSettingsHandler.SetFPSLocationAsync(gameClassId, location);
        }

        #endregion
    }
}
