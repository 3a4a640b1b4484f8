/*
 * Routes overlay error notifications to handlers chosen by subsystem. HandleErrorNotification
 * first turns DPI notifications into an analytics counter. Otherwise it looks up the lower-cased
 * SubSystem in a static table of three handlers. Coexistence notices become a flag set pushed into
 * the overlay model, and input or render hook failures are forwarded to OverlayService. Exceptions
 * raised inside any handler are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using OWServerCLIWrapper;

namespace IxneVia.Client.BL.OverlayAdapters
{
    internal class OverlayErrorNotificationsHandler
    {
        static readonly ILogger _logger = LogHelper.GetLogger();
        private readonly OverlayService _overlayService;

        /// <summary>
        /// Keys must stay lower-case, because the lookup lower-cases SubSystem before matching. The
        /// table is shared by all instances, and each entry receives the instance it should act on.
        /// </summary>
        static Dictionary<string, Action<OverlayErrorNotificationsHandler, ErrorNotificationsEventArgs>> _errorHandlers =
            new Dictionary<string, Action<OverlayErrorNotificationsHandler, ErrorNotificationsEventArgs>>
            {
                { "coexistence_notification", (a, b) => a.HandleCoexistence(b) },
                { "overlay_hooking_error", (a, b) => a.OnInputHookingError(b) },
                { "client_render_hook_error", (a, b) => a.OnRenderHookingError(b) },
            };

        public OverlayErrorNotificationsHandler(OverlayService overlayService)
        {
            _overlayService = overlayService;
        }

        public void HandleErrorNotification(ErrorNotificationsEventArgs info)
        {
            try
            {
                // Runs before the subsystem lookup and matches on EId alone, so a DPI notification
                // is consumed whatever its SubSystem says.
                if(HandleDPIAwareness(info))
                {
                    return;
                }

                // A null SubSystem becomes empty and ends the call silently, with no
                // missing-handler warning.
                var subSystem = info.SubSystem?.ToLower() ?? string.Empty;
                if (string.IsNullOrEmpty(subSystem))
                {
                    return;
                }

                // An unknown subsystem is only logged as a warning; the notification is dropped.
                if (!_errorHandlers.TryGetValue(subSystem, out var handler) || handler == null)
                {
                    _logger.LogWarning("Missing overlay error handler to '" + subSystem + "'");
                    return;
                }

                handler?.Invoke(this, info);
            }
            catch (Exception exp)
            {
                _logger.LogErrorEx("Overlay error notification '" + info.SubSystem + "' ('" + info.Message + "')error  ", exp);
            }
        }

        private bool HandleDPIAwareness(ErrorNotificationsEventArgs info)
        {
            if (info.EId != (uint)ErrorNotificationId.DPI)
            {
                return false;
            }

            // Sends 0 when Message is exactly "DPI_UNAWARE" and 1 for any other text, including
            // null.
            LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(
                eIxneviaAnalytics.DPIAwareness, info.Message == "DPI_UNAWARE" ? 0 : 1);

            return true;
        }

        private void HandleCoexistence(ErrorNotificationsEventArgs info)
        {
            // Only Information-level coexistence notices are processed; other ids under this
            // subsystem are ignored.
            if (info.EId != (uint)ErrorNotificationId.Information)
            {
                return;
            }

            _logger.LogWarning("coexistence detected for process " + 
                _overlayService.Model?.CurrentInjectedProcess + ": " + info.Message);

            // Message is a semicolon-separated list of enum names. For example, "A;;B" ORs the
            // flags A and B, skips the empty entry, and drops any name that does not parse.
            var coo = info.Message?.Split(';');
            if (coo == null || coo.Length == 0)
            {
                return;
            }
            var coexistenceApps = (ODKv2API.KnownOverlayCoexistenceApps)0;

            foreach(var app in coo)
            {
                if(!string.IsNullOrEmpty(app) && Enum.TryParse<ODKv2API.KnownOverlayCoexistenceApps>(app, out var flag))
                {
                    coexistenceApps |= flag;
                }
            }

            // Pushes the combined flags to the model even when nothing parsed, which passes the
            // zero value.
            _overlayService.Model?.UpdateCoexistenceApps(coexistenceApps);
        }

        private void OnInputHookingError(ErrorNotificationsEventArgs info)
        {
            _overlayService?.NotifyOverlayInputHookFailer(info.Message);
        }

        private void OnRenderHookingError(ErrorNotificationsEventArgs info)
        {
            _overlayService?.NotifyOverlayRenderHookFailer(info.Message);
        }
    }
}
