using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.Services;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class SupportedVideoEncodersEventArgs : EventArgs
    {
        public bool status;
    }

    public class OverlayModel : IOverlayModel
    {
        public delegate void StateChangedDelegate(object i_Sender, eOverlayStateChangedProperty i_Property);
        public event StateChangedDelegate StateChanged;

        /// <summary>
        /// true if the overlay window is in foreground, otherwise, false.
        /// </summary>
        public event EventHandler<ForegroundChangedEventArgs> InForegroundChanged;
        public event EventHandler<GameFocusForegroundChangedEventArgs> GameFocusChanged;

        private readonly OverlayService m_Service;

        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        private bool m_InForeground;
        private bool m_GameInFocus;

        private DateTime? m_FirstRendrerFrameTime;
        private bool m_HadFirstFrame;
        private bool m_HadGoodFrameRate;
        private bool m_HadGoodFrameRateWhileInForeground;
        private eFrameRenderEvent m_LastFrameRate;
        private eFrameRendererType m_RenderingEngine;
        private eOverlayWindowMode m_WindowMode;
        private string m_CurrentInjectedProcess;

        /// <summary>
        /// Called when the injected process becomes null, so nothing measured for one game carries
        /// over to the next injection.
        /// </summary>
        private void clearProcessRelatedFlags()
        {
            LastFrameRate = eFrameRenderEvent.None;
            HadFirstFrame = false;
            FirstRendrerFrameTime = null;
            m_HadGoodFrameRate = false;
            HadGoodFrameRateWhileInForeground = false;

            // Assigning through the properties rather than the fields raises a StateChanged event
            // for each value that actually changes.
            WindowMode = eOverlayWindowMode.None;
            // Since we know that the overlay was injected - and we get the GameInfo after injection was complete - we can know if the overlay (DX or D3D9)
            // started before the GameInfo was available (ODK V2 in case the game was already injected)
            
            // This is here because we're already tracking the CurrentInjectedProcess, and we don't have anything specific linking the OverlayModel to specific GameInfo
            // Practically, there's LastKnownInjectingRequestGameInfo but it's not 100% secure since the game info could be nulled (between different injections)
            CoexistenceOverlays = ODKv2API.KnownOverlayCoexistenceApps.None;
        }

        public OverlayModel(OverlayService i_Service)
        {
            m_Service = i_Service;
        }

        /// <summary>
        /// This is the last overlay-injection request fppr the game (In case It is still not sent to the service yet)
        /// Can be NULL at any point in time
        /// </summary>
        public GameInfo LastKnownInjectingRequestGameInfo { get; set; }

        private void syncRequired()
        {
        }

        private void onStateChanged(eOverlayStateChangedProperty i_Property)
        {
            syncRequired();

            if (LogHelper.LogVerboseEnabled)
                s_Logger.LogVerbose("Firing StateChanged with property name '{0}'", i_Property);

            if (StateChanged != null)
                StateChanged(this, i_Property);
        }

        public void UpdateOverlayState(bool overlayInForeground, bool gameIsInFocus)
        {
            // Both flags are compared against the stored values before they are overwritten, so a
            // repeated call with unchanged values raises no event.
            var foregroundChanged = overlayInForeground != m_InForeground;
            var gameFocusChanged = (m_GameInFocus != gameIsInFocus);

            m_InForeground = overlayInForeground;
            m_GameInFocus = gameIsInFocus;

            // Only one event is raised per call: when foreground and focus change together, only
            // InForegroundChanged fires and GameFocusChanged is not raised.
            if (foregroundChanged)
            {
                InvokeForegroundChanged(m_InForeground);
            }
            else if (gameFocusChanged && !foregroundChanged)
            {
                //if gameFocus changed and foreground did not, there is a scenario that "GamepFocusChanged" and "NewFocus" is the same, and
                //we should trigger apropriate event
                InvokeGameFocusChanged(m_GameInFocus);
            }
        }

        private void InvokeForegroundChanged(bool value)
        {
            // Posted asynchronously to the UI thread, so m_InForeground is read when the callback
            // runs and may already differ from the value passed in; the event args use the
            // captured value instead.
            RunOnGUI.RunGUIAsync(() =>
            {
                try
                {
                    if (LogHelper.LogVerboseEnabled)
                    {
                        s_Logger.LogVerbose("InForeground changed from {0} to {1}", m_InForeground,
                            !m_InForeground);
                    }

                    InForegroundChanged?.Invoke(this, new ForegroundChangedEventArgs()
                    {
                        IsInForeground = value,
                        IsFirstForegroundChange = m_Service?.FirstForegroundChange ?? false
                    });

                    if (m_Service != null)
                    {
                        // Cleared after the handlers run, so only the first delivered foreground
                        // change reports IsFirstForegroundChange as true.
                        m_Service.FirstForegroundChange = false;
                    }

                    onStateChanged(eOverlayStateChangedProperty.InForeground);
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("InForeground changed error", ex);
                }
            }, DispatcherPriority.Normal, false);
        }

        private void InvokeGameFocusChanged(bool value)
        {
            RunOnGUI.RunGUIAsync(() =>
            {
                try
                {
                    if (LogHelper.LogVerboseEnabled)
                    {
                        s_Logger.LogVerbose("InForeground changed from {0} to {1}", m_InForeground,
                            !m_InForeground);
                    }
                    GameFocusChanged?.Invoke(this, new GameFocusForegroundChangedEventArgs()
                    {
                        IsInForeground = m_InForeground,
                        GameInFocus = value
                    });
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("InForeground changed error", ex);
                }
            }, DispatcherPriority.Normal, false);
        }


        public bool InForeground
        {
            get
            {
                return m_InForeground;
            }
        }

        public bool GameInFocus
        {
            get
            {
                return m_GameInFocus;
            }
        }

        public DateTime? FirstRendrerFrameTime
        {
            get
            {
                syncRequired();
                return m_FirstRendrerFrameTime;
            }
            set
            {
                syncRequired();
                if (m_FirstRendrerFrameTime != value)
                {
                    m_FirstRendrerFrameTime = value;
                }
            }
        }

        /// <summary>
        /// True if there was at least one render frame since injected.
        /// </summary>
        public bool HadFirstFrame
        {
            get
            {
                syncRequired();
                return m_HadFirstFrame;
            }
            set
            {
                syncRequired();
                if (m_HadFirstFrame != value)
                {
                    if (LogHelper.LogVerboseEnabled)
                        s_Logger.LogVerbose("HadFirstFrame changed from {0} to {1}", m_HadFirstFrame, value);

                    m_HadFirstFrame = value;
                    onStateChanged(eOverlayStateChangedProperty.HadFirstFrame);
                }
            }
        }

        /// <summary>
        /// Both flags only move from false to true here; they return to false only through
        /// clearProcessRelatedFlags when the injected process is cleared.
        /// </summary>
        private void testAndSetHadGoodFrameRateWhileInjected()
        {
            // Once we've had a good frame-rate, update the member flag
            if (m_LastFrameRate == eFrameRenderEvent.NormalRate ||
                m_LastFrameRate == eFrameRenderEvent.HighRate)
            {
                m_HadGoodFrameRate = true;
            }

            // If we've had a good frame-rate in the past and the foreground flag signals we're in the foreground
            // Then we must update the proper flag (Unless already set)
            if (m_HadGoodFrameRate && InForeground)
            {
                HadGoodFrameRateWhileInForeground = true;
            }
        }

        /// <summary>
        /// True if there was at least one moment when we were injected and in normal/high frame rate mode while the overlay was in foreground
        /// 'Injected' means since the game was connected to the overaly service
        /// Currently used for analytics events (in LL level flow)
        /// </summary>
        public bool HadGoodFrameRateWhileInForeground
        {
            get
            {
                syncRequired();
                return m_HadGoodFrameRateWhileInForeground;
            }
            set
            {
                syncRequired();

                if (m_HadGoodFrameRateWhileInForeground != value)
                {
                    if (LogHelper.LogVerboseEnabled)
                        s_Logger.LogVerbose("HadGoodFrameRateWhileInForeground changed from {0} to {1}", m_HadGoodFrameRateWhileInForeground, value);

                    m_HadGoodFrameRateWhileInForeground = value;
                    onStateChanged(eOverlayStateChangedProperty.HadGoodFrameRateWhileInForeground);
                }
            }
        }

        public eFrameRenderEvent LastFrameRate
        {
            get
            {
                syncRequired();
                return m_LastFrameRate;
            }
            set
            {
                syncRequired();

                if (m_LastFrameRate != value)
                {
                    if (LogHelper.LogVerboseEnabled)
                        s_Logger.LogVerbose("LastFrameRate changed from {0} to {1}", m_LastFrameRate, value);

                    m_LastFrameRate = value;
                    // Evaluated after the new rate is stored, so a change to NormalRate or
                    // HighRate counts immediately.
                    testAndSetHadGoodFrameRateWhileInjected();
                    onStateChanged(eOverlayStateChangedProperty.LastFrameRate);
                }
            }
        }

        public eFrameRendererType RenderingEngine
        {
            get
            {
                syncRequired();
                return m_RenderingEngine;
            }
            set
            {
                syncRequired();

                if (m_RenderingEngine != value)
                {
                    s_Logger.LogInfo("RenderingEngine changed from {0} to {1}", m_RenderingEngine, value);
                    m_RenderingEngine = value;
                    onStateChanged(eOverlayStateChangedProperty.RenderingEngine);
                }
            }
        }

        public eOverlayWindowMode WindowMode
        {
            get
            {
                syncRequired();
                return m_WindowMode;
            }
            set
            {
                syncRequired();

                if (m_WindowMode != value)
                {
                    if (LogHelper.LogVerboseEnabled)
                        s_Logger.LogVerbose("WindowMode changed from {0} to {1}", m_WindowMode, value);

                    m_WindowMode = value;
                    onStateChanged(eOverlayStateChangedProperty.WindowMode);
                }
            }
        }

        /// <summary>
        /// The id is set before the name, so handlers of CurrentInjectedProcessChanged already see
        /// the new id.
        /// </summary>
        public void SetOverlyProcessInfo(string processName, uint processID)
        {
            s_Logger.LogInfo($"New overlay game process pid:{processID} - {processName}");
            CurrentInjectedProcessId = processID;
            CurrentInjectedProcess = processName;
            // Nullified here since the LastKnownInjectingRequestGameInfo is only for the pre-injection 'request'
            LastKnownInjectingRequestGameInfo = null;
        }

        public uint CurrentInjectedProcessId { get; private set; }

        public string CurrentInjectedProcess
        {
            get
            {
                syncRequired();
                return m_CurrentInjectedProcess;
            }
            set
            {
                syncRequired();
                if (m_CurrentInjectedProcess != value)
                {
                    if (LogHelper.LogVerboseEnabled)
                        s_Logger.LogVerbose("CurrentInjectedProcess changed from {0} to {1}", m_CurrentInjectedProcess,
                            value);

                    m_CurrentInjectedProcess = value;

                    // Empty and null both reset the engine to Unknown, but only null runs the full
                    // per-process reset; an empty name keeps the frame-rate flags of the previous
                    // process.
                    if (string.IsNullOrEmpty(value))
                    {
                        RenderingEngine = eFrameRendererType.Unknown;
                    }

                    // Clearing the flags raises its own StateChanged events for LastFrameRate,
                    // HadFirstFrame, HadGoodFrameRateWhileInForeground and WindowMode before the
                    // CurrentInjectedProcess event fires.
                    if (value == null)
                        clearProcessRelatedFlags();

                    if (string.IsNullOrEmpty(value))
                        RenderingEngine = eFrameRendererType.Unknown;
                    // Subscribers are invoked synchronously on the setter's thread, unlike the
                    // foreground and focus events, which are posted to the UI thread.
                    onCurrentInjectedProcessChanged(EventArgs.Empty);
                    onStateChanged(eOverlayStateChangedProperty.CurrentInjectedProcess);
                }
            }
        }

        public event EventHandler CurrentInjectedProcessChanged;

        private void onCurrentInjectedProcessChanged(EventArgs i_Args)
        {
            syncRequired();
            if (CurrentInjectedProcessChanged != null)
                CurrentInjectedProcessChanged(this, i_Args);
        }
                
        /// <summary>
        /// Compared as a whole value, so any change, including a removal, raises StateChanged, but
        /// only a non-None value is reported to analytics.
        /// </summary>
        internal void UpdateCoexistenceApps(ODKv2API.KnownOverlayCoexistenceApps coexistenceApps)
        {
            // Only report an event if a new item (or items) are in the list
            if (CoexistenceOverlays == coexistenceApps)
                return;
            CoexistenceOverlays = coexistenceApps;
            onStateChanged(eOverlayStateChangedProperty.CoexistenceApps);

            if (coexistenceApps != ODKv2API.KnownOverlayCoexistenceApps.None)
                ReportOverlayCoexistenceApps(coexistenceApps);
        }

        public ODKv2API.KnownOverlayCoexistenceApps CoexistenceOverlays { get; set; }

        /// <summary>
        /// Any failure while building or sending the report is swallowed; analytics never
        /// interrupts the caller.
        /// </summary>
        internal static void ReportOverlayCoexistenceApps(ODKv2API.KnownOverlayCoexistenceApps coexistenceApps)
        {
            try
            {
                // Report an 'overlay coexistence' analytics event, with the proper data
                var loginSession = LoginSession.Instance;
                // Locate the target Game Info
                int gameId =loginSession?.GamesManager?.GetCurrentlyPlayedGame()?.NativeID ?? loginSession.OverlayService?.Model?.LastKnownInjectingRequestGameInfo?.NativeID ?? 0;
                 
                // Send analytics event

                // Format JSON with the proper fields
                // using JSON instead of more sophisticated data structures to avoid adding analytics aggregation dependencies
                var overlaysJsonData = GameNotInjectedReporter.CoexistenceOverlaysJson(coexistenceApps);
                // Nothing is sent when there is no JSON to report.
                if (string.IsNullOrEmpty(overlaysJsonData))
                    return;
                LoginSession.Instance.IxneviaService?.SendAnalyticsCounterAsync(eIxneviaAnalytics.OverlayCoexistence, gameId, new Dictionary<string, string>()
                    {
                        {"overlays", overlaysJsonData},
                        {"gameId", gameId.ToString()},
                    }
                    );
            }
            catch { }   
        }
    }


}
