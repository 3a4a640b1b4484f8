using System.Threading;
using System.Threading.Tasks;
using IxneVia.Client.Core.Capture.Replays.Highlights.Configuration;
using IxneVia.Client.Core.ODKv2.Games.Events.EventsBus;
using ODKv2API;

namespace IxneVia.Client.Core.Capture.Replays.Highlights.GameEventsHandlers
{
    /// <summary>
    /// CSGO handler
    /// CSGO has "match end" event but it does not "match over" (user might go back to main menu and still watch 
    /// his match). So we handle this by having the events ignored until state is set to "LIVE" (via the round state).
    /// Moreover, CSGO (at least for now) will send both "kill" and "headshot" but we should only trigger once. Therefore
    /// we are keeping the "Kill" event for 100 msec and see if "headshot" is triggering. If "headshot" is triggering
    /// we ignore the "kill" event and raise the "headshot" else if we got no "headshot" in the 100msec we raise the Kill  
    /// </summary>
    internal sealed class CSGOHandler : DefaultHandler
    {
        #region ctor
        /// <summary>
        /// No setup is needed here: the round flag starts false, so events are dropped until a
        /// "live" round phase arrives.
        /// </summary>
        public CSGOHandler()
        {}
        #endregion ctor

        #region statics/consts
        /// The category we should check to understand if we are in the "preround" (e.g. loading/freeze time) or the "round" phase
        private const string kInfoFeature = "info";

        /// The category we should check to understand if we are in the "preround" (e.g. loading/freeze time) or the "round" phase
        private const string kRoundCategory = "round";

        /// The category we should check to understand if we are in the "preround" (e.g. loading/freeze time) or the "round" phase
        private const string kPhasedValue = "phase";

        /// <summary>
        /// time out to wait for "headshot" after a "kill" event has been triggered.
        /// (note that if HS is immediate after a "kill" event, we would consider it a "headshot" and dropp the "kill")
        /// </summary>
        private const int kKillEventTimeout = 100;
        #endregion statics/consts

        #region state
        /// <summary>
        /// Sync object for multithreading
        /// </summary>
        private object _sync = new object();

        /// <summary>
        /// Should the events are currently passed to the recording or should we drop them (we drop if not "round started")
        /// </summary>
        private bool _isLiveRound = false;

        /// <summary>
        /// Currently pending kill event to be passed if there is no "Headshot" event in the next 100msec
        /// </summary>
        private HighlightEvent _pendingKill;

        /// <summary>
        /// Allow us to stop the "timer" if there is headshot in this timeslot
        /// </summary>
        private CancellationTokenSource _killEventCencelToken;


        #endregion state

        #region DefaultHandler Methods
        /// <summary>
        /// Only "match_end" is checked as a feature name here; the base "match" feature check is
        /// replaced, not extended.
        /// </summary>
        protected override bool HandleMatchFeature(IGameEventsHandlerDelegate handlerDelegate, GameEventsMetaData data)
        {
            // The end is only reported while match data exists, so a repeated "match_end" after
            // the match is closed is not forwarded and not consumed.
            if (handlerDelegate.HasMatchData && data.Feature=="match_end")
            {
                handlerDelegate.OnMatchEnded("");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Events outside a live round return false without reaching the base, which also skips any
        /// trigger_match_end handling for them.
        /// </summary>
        protected override bool HandleHighlightEvent(GameEventsMetaData data, IGameEventsHandlerDelegate handlerDelegate)
        {
            // do not handle events unless we have live round
            if (!_isLiveRound)
            {
                return false;
            }

            return base.HandleHighlightEvent(data, handlerDelegate);
        }

        /// <summary>
        /// Tracks the round phase, then still lets the base check whether this info maps to a
        /// highlight.
        /// </summary>
        protected override bool HandleHighlightInfo(ODKv2API.OdkV2GameEventsInfo data, IGameEventsHandlerDelegate handlerDelegate)
        {
            if (data.feature == kInfoFeature && 
                data.category == kRoundCategory && 
                data.key == kPhasedValue)
            {
                // Any phase value other than "live" turns events off, so freeze time and warmup
                // both stop highlights.
                _isLiveRound = (data.value == "live");
            }

            return base.HandleHighlightInfo(data, handlerDelegate);
        }

        /// <summary>
        /// Every path runs under _sync because the delayed kill continuation touches the same
        /// fields from a thread-pool thread.
        /// </summary>
        protected override void NotifyHighlightEvent(IGameEventsHandlerDelegate handler, HighlightEvent highlightData, HighlightEventData extraData = null)
        {
            lock (_sync)
            {
                // A kill is held back rather than sent, so a headshot arriving within
                // kKillEventTimeout can replace it.
                if (highlightData.GEPEventFeature == "kill")
                {
                    SetKillTimeOut(handler, highlightData);
                }
                else if (highlightData.GEPEventFeature == "headshot")
                {
                    // Cancelling first stops the pending continuation from sending the kill that
                    // is discarded below.
                    KillTimer();

                    // if we got a "kill" before "HS" ignore it (we should raise only one)
                    if (_pendingKill != null)
                    {
                        _logger.Info("CSGO handler: cancel 'kill' event due to 'headshot' event");
                        _pendingKill = null;
                    }

                    base.NotifyHighlightEvent(handler, highlightData, extraData);
                }
                else
                {
                    base.NotifyHighlightEvent(handler, highlightData, extraData);
                }
            }
        }

        #endregion DefaultHandler Methods

        #region state Methods
        /// <summary>
        /// Must be called with _sync held; it replaces both _pendingKill and the cancellation
        /// source.
        /// </summary>
        private void SetKillTimeOut(IGameEventsHandlerDelegate handler, HighlightEvent highlightData)
        {
            // Cancel the previous window before starting a new one, so only one delay can be live
            // at a time.
            KillTimer();
            if (_pendingKill != null)
            {
                _logger.Info("CSGO handler: double kill event");
                // A second kill inside the window sends the earlier kill at once, so back-to-back
                // kills each produce one highlight.
                base.NotifyHighlightEvent(handler, _pendingKill);
                _pendingKill = null;
            }

            _pendingKill = highlightData;
            var cts = new CancellationTokenSource();
            _killEventCencelToken = cts;
            // The wait starts at the moment of the kill, so a headshot must come within 100 ms of
            // it.
            Task.Delay(kKillEventTimeout, cts.Token).ContinueWith((t) =>
            {
                // Runs after the delay or after cancellation; a cancelled or replaced window does
                // nothing.
                lock (_sync)
                {
                    if (t.IsCanceled || _killEventCencelToken != cts)
                    {
                        return;
                    }

                    if (_pendingKill != null)
                    {
                        base.NotifyHighlightEvent(handler, _pendingKill);
                        _pendingKill = null;
                    }

                    try
                    {
                        // Only the continuation of the current window reaches here, so it
                        // disposes and clears its own source.
                        if (_killEventCencelToken!=null)
                        {
                            _killEventCencelToken.Dispose();
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        _killEventCencelToken = null;
                    }
                }
            });
        }

        /// <summary>
        /// Safe to call with no window open; a null source returns at once.
        /// </summary>
        private void KillTimer()
        {
            if (_killEventCencelToken==null)
            {
                return;
            }
            try
            {
                // Cancel comes before Dispose, so the continuation is still woken and does not
                // wait for the full delay.
                _killEventCencelToken.Cancel();
                _killEventCencelToken.Dispose();
            }
            catch
            {
            }
            finally
            {
                _killEventCencelToken = null;
            }
        }
        #endregion state Methods


    }
}
