/*
 * Sets up the store-window base for ODKv2 API helpers, passing the browser view, store extension
 * and parent straight to ODKv2APIHelper typed on IStoreWindow.
 */
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ODKv2.Store;
using IxneVia.Client.Core.Utils;
using Ixnevia.Cef;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using ODKv2API;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// Base for store-window API objects; InvokeCallback and InvokeRecurringCallback return at once
    /// and do nothing with callbackId or args.
    /// </summary>
    public abstract class ODKv2APILocalStoreHelper : ODKv2APIHelper<IStoreWindow>
    {
        #region Constructors
        /// <summary>
        /// The parent is typed as this class, so a store helper can only be nested under another
        /// store helper.
        /// </summary>
        protected ODKv2APILocalStoreHelper(IWebBrowser i_BrowserView, IExtension storeExtension, ODKv2APILocalStoreHelper parent)
            : base(i_BrowserView, storeExtension, parent)
        {
        }
        #endregion

        #region Public methods
        public void InvokeCallback(long callbackId, params object[] args)
        {
            return;
        }

        public void InvokeRecurringCallback(long callbackId, params object[] args)
        {
            return;
        }
        #endregion

        #region Members
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        #endregion
    }
}
