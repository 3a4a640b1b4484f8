/*
 * Lets an extension page, under the name "perf", control and query the singleton
 * HardwareMonitorManager. The page can start and stop collection, fetch collected data for a
 * match, list supported games, and read or change whether monitoring is enabled. Each method that
 * takes a callback returns without doing anything when it is null. The start, stop and data
 * methods turn any exception into an error reply carrying the exception text. Enablement changes
 * reach the page only after an "onEnablementChanged" listener subscribes a handler, which Dispose
 * later removes.
 */
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using IxneVia.Client.Core.HardwareMonitor;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using System;

namespace IxneVia.Client.Core.ODKv2
{
    public class IxneviaInternalPerformance : ODKv2APILocalHelper, ODKv2API.IIxneviaInternalPerf
    {
        public event EventHandler onEnablementChanged = delegate { };

        public IxneviaInternalPerformance(IWebBrowser browserView, IExtension extension, ODKv2APILocalHelper parent)
             : base(browserView, extension, parent)
        {
        }

        protected override string Name
        {
            get { return "perf"; }
        }

        /// <summary>
        /// The checks run in order: no session gives "no running session", then a disabled monitor
        /// gives "monitor is disabled", and only after both is Start called. With a null callback,
        /// Start is never attempted.
        /// </summary>
        public void start(ODKv2API.JSFunctionDescriptor callback)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                if (HardwareMonitorManager.Instance.HasSession == false)
                {
                    callback.Invoke(new { status = "error", error = "no running session"});
                    return;
                }
                if (HardwareMonitorManager.Instance.IsMontiorDisabled())
                {
                    callback.Invoke(new { status = "error", error = "monitor is disabled" });
                    return;
                }

                HardwareMonitorManager.Instance.Start();
                callback.Invoke(new {status = "success"});
            }
            catch (Exception e)
            {
                callback.Invoke(new {status = "error", error = e.ToString()});
            }
        }

        /// <summary>
        /// Unlike start, stop does not check whether the monitor is disabled; it only requires a
        /// session.
        /// </summary>
        public void stop(ODKv2API.JSFunctionDescriptor callback)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                if (HardwareMonitorManager.Instance.HasSession == false)
                {
                    callback.Invoke(new { status = "error", error = "no running session" });
                    return;
                }

                HardwareMonitorManager.Instance.Stop();
                callback.Invoke(new {status = "success"});
            }
            catch (Exception e)
            {
                callback.Invoke(new {status = "error", error = e.ToString()});
            }
        }

        /// <summary>
        /// GetMatchInfo returns the collected data and fills gameInfo through an out parameter.
        /// </summary>
        public void getHardwareData(int gameId, string pseudoMatchId, ODKv2API.JSFunctionDescriptor callback)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                object gameInfo = null;
                object collectedData = HardwareMonitorManager.Instance.GetMatchInfo(gameId, pseudoMatchId, out gameInfo);
                // A null result is reported as "can't find match", and gameInfo is not sent in
                // that case.
                if (collectedData == null)
                {
                    callback.Invoke(new { status = "error", error = "can't find match" });
                    return;
                }

                callback.Invoke(new { status = "success", data = collectedData, gameInfo = gameInfo});
                // The forced collection runs only on the success path, after the data has been
                // handed to the callback.
                MemoryController.PerformGCCollect();
            }
            catch (Exception e)
            {
                callback.Invoke(new {status = "error", error = e.ToString()});
            }
        }

        public void getSupportedGames(ODKv2API.JSFunctionDescriptor callback)
        {
            if (callback == null)
            {
                return;
            }

            callback.Invoke(new
            {
                status = "success",
                data = HardwareMonitorManager.Instance.GetSupportedGames()
            });
        }

        public void isMonitorEnabled(ODKv2API.JSFunctionDescriptor callback)
        {
            if (callback == null)
            {
                return;
            }

            bool disable = false;
            // IsMontiorDisabled returns false when monitoring is on. Otherwise, the flag it fills
            // through ref is reported as disableByUser.
            if(HardwareMonitorManager.Instance.IsMontiorDisabled(ref disable) == false)
            {
                callback.Invoke(new { success = true});
            }
            else
            {
                callback.Invoke(new
                {
                    success = false,
                    disableByUser = disable,
                });
            }
        }

        /// <summary>
        /// The method takes an "enable" flag but the manager takes a "disable" flag, hence the
        /// negation: enable(true) calls DisableMonitor(false). No reply is sent.
        /// </summary>
        public void enable(bool enable)
        {
            HardwareMonitorManager.Instance.DisableMonitor(!enable);
        }

        public override void Dispose()
        {
            HardwareMonitorManager.Instance.EnablementChanged -= MonitorEnablementChanged;
            base.Dispose();
        }

        protected override void OnEventListenerAdded(string eventName)
        {
            if (eventName == "onEnablementChanged")
            {
                // Remove-then-add keeps a single subscription however many times the listener is
                // registered.
                HardwareMonitorManager.Instance.EnablementChanged -= MonitorEnablementChanged;
                HardwareMonitorManager.Instance.EnablementChanged += MonitorEnablementChanged;
            }
            base.OnEventListenerAdded(eventName);
        }

        /// <summary>
        /// Ignores the event args and re-queries the manager, which fills both disable reasons;
        /// success is true only when the monitor is not disabled.
        /// </summary>
        private void MonitorEnablementChanged(object sender, EventArgs e)
        {
            bool disable = false;
            bool disableByWindowsUpdate = false;
            bool isEnabled = HardwareMonitorManager.Instance.IsMontiorDisabled(ref disable, ref disableByWindowsUpdate) == false;

            this.InvokeEvent("onEnablementChanged", new
            {
                success = isEnabled,
                disableByUser = disable,
                disableByWindowsUpdate = disableByWindowsUpdate,
            }, "");
        }
        private static readonly ILogger _logger = LogHelper.GetLogger();
    }
}
