/*
 * Adds script injection to an extension's browser view after each page load.
 * ApplyDynamicContentScripts first collects the injection actions that apply to the extension. If
 * any apply, it attaches a FinishLoading handler that runs them after each main-frame load. The
 * subscription action loads a script resource from a fixed web-app extension and runs it in the
 * page on a background task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixnevia.Cef;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using IxneVia.Client.BL;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.CommonUtils.Logging;
using System.IO;
using IxneVia.Client.BL.ODKAdapters;
using ODKPermissions = IxneVia.BL.Interfaces.ODKv2.Permissions;

namespace IxneVia.Client.Core.ODKv2
{
    public class ExtensionConentScriptInjector
    {
        private const string KStoreSubscruptionFile = "subscriptions/subscriptions-content-script.js";

        private static ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// If no action applies, no handler is attached. Otherwise the same list runs after every
        /// main-frame load, and each action's exception is logged on its own so one failure doesn't
        /// stop the rest.
        /// </summary>
        internal static void ApplyDynamicContentScripts(Extension extension, IWebBrowser webBrowser)
        {
            List<Action<IWebBrowser>> conentScriptInjectionActions = new List<Action<IWebBrowser>>();

            AddSubscriptionConentScript(extension, webBrowser, conentScriptInjectionActions);

            if (conentScriptInjectionActions.Count == 0)
                return;

            webBrowser.FinishLoading += (obj, e) =>
            {
                // Subframe loads are ignored, so scripts run once per page, not once per frame.
                if (!e.IsMainFrame)
                    return;

                foreach (Action<IWebBrowser> action in conentScriptInjectionActions)
                {
                    var w = obj as IWebBrowser;
                    try
                    {
                        action(w);
                    }
                    catch (Exception err)
                    {
                        _logger.LogErrorEx($"'{w?.StartUrl}' apply dynamic content script error", err);
                    }
                }
            };
        }

        /// <summary>
        /// Adds the subscription action only for a non-background page whose extension has the
        /// SubscriptionContentScript permission bit. Any error is logged and the list is left as it
        /// was.
        /// </summary>
        private static void AddSubscriptionConentScript(Extension ext, IWebBrowser webBrowser, List<Action<IWebBrowser>> injectionList)
        {
            try
            {
                if (ext == null || ext.ExtensionData == null)
                    return;

                // do not add to the background page
                if (webBrowser.IsBackgroundPage)
                    return;

                // If ExtensionData is not of this ExtensionData type, the cast gives null and the
                // error is caught and logged below.
                if (((ext.ExtensionData as ExtensionData).Permissions & ODKPermissions.SubscriptionContentScript) == 0)
                    return;

                injectionList.Add((IWebBrowser w) => {
                    // Runs injection on a thread-pool task so the load handler returns without
                    // waiting for the resource read.
                    Task.Run(() =>  
                    {
                        InjectSubscriptionContentSctipt(w);
                    });
                });
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"error add subscription script to '{webBrowser.WindowName}' ('{webBrowser.StartUrl}')", e);
            }
        }

        /// <summary>
        /// Looks up one web-app extension by a fixed ID and reads the subscription script from its
        /// resources. If the extension or the script is missing, it returns without running
        /// anything. Otherwise the whole script text is run in the given browser.
        /// </summary>
        private static async void InjectSubscriptionContentSctipt(IWebBrowser webBrowser)
        {
            try
            {
                var subscriptionExt = AppCenter.Instance.ExtensionManager.GetExtension("ojgnfnbjckbpfaciphphehonokbggjhpnnoafack") as ExtensionWebApp;
                if (subscriptionExt == null)
                    return;

                // The kExtensionValidation feature flag's enabled state is inverted before it is
                // passed as the second argument.
                var stream = await subscriptionExt.GetResourceWithValidation(KStoreSubscruptionFile, !Ixnevia.Extensions.Features.kExtensionValidation.Enabled);
                if (stream == null)
                {
                    _logger.LogWarning($"error apply subscription script to '{webBrowser.WindowName}': can't find script.");
                    return;
                }

                using (StreamReader sr = new StreamReader(stream))
                {
                    webBrowser?.ExecuteJavaScript(sr.ReadToEnd(), string.Empty);                    
                }
                stream.Dispose();
            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"error apply subscription script to '{webBrowser.WindowName}' ('{webBrowser.StartUrl}')", e);
            }
        }
    }
}
