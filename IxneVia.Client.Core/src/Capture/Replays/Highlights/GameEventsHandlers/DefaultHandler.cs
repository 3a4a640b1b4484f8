/*
 * Turns GEP events and info updates into highlight notifications, using the GameConfig held by the
 * delegate. OnEvent checks for match end first, whether or not the delegate is active, and only
 * then looks for a highlight. OnInfo consumes the pseudo_match_id info as match start or end, and
 * otherwise matches the info against the configured info entries. NotifyHighlightEvent picks the
 * timing and builds the HighlightTriggeredData, and it always runs the match-end trigger. The
 * protected virtual methods are the hooks that game-specific subclasses override.
 */
using System;
using IxneVia.Client.Core.Capture.Replays.Highlights.Configuration;
using IxneVia.Client.Core.ODKv2.Games.Events.EventsBus;
using ODKv2API;

namespace IxneVia.Client.Core.Capture.Replays.Highlights.GameEventsHandlers
{
    /// <summary>
    /// Default GEP handler
    /// </summary>
    internal class DefaultHandler : IGameEventsHandler
    {
        #region ctor
        public DefaultHandler()
        {
        }
        #endregion ctor

        #region statics/consts
        /// <summary>
        /// Static, so every instance of this handler and its subclasses shares one logger.
        /// </summary>
        protected static readonly HighlightsLogger _logger = HighlightsLogger.Instance;
        #endregion statics/consts

        #region IGameEventsHandler
        /// <summary>
        /// Pass an event to the extension (if not matching the acceptable events raise an error)
        /// </summary>
        /// <param name="data"></param>
        /// <param name="handlerDelegate"></param>
        public virtual void OnEvent(GameEventsMetaData data, IGameEventsHandlerDelegate handlerDelegate)
        {
            // The match check runs before the IsActive test, so a match can end even while the
            // delegate is inactive.
            if (HandleMatchFeature(handlerDelegate, data))
            {
                return;
            }

            if (!handlerDelegate.IsActive)
            {
                return;
            }

            HandleHighlightEvent(data, handlerDelegate);
        }

        /// <summary>
        /// Notify extension about game info container
        /// </summary>
        /// <param name="data"></param>
        /// <param name="handlerDelegate"></param>
        public virtual void OnInfo(OdkV2GameEventsInfo data, IGameEventsHandlerDelegate handlerDelegate)
        {
            if (IsMatchStartEndInfo(data, handlerDelegate))
            {
                return;
            }


            // OnInfo does not test IsActive itself; HandleHighlightInfo does.
            HandleHighlightInfo(data, handlerDelegate);
        }

        #endregion IGameEventsHandler

        #region Methods

        /// <summary>
        /// Handles an event
        /// </summary>
        /// <param name="data">event</param>
        /// <returns></returns>
        protected virtual bool HandleHighlightEvent(GameEventsMetaData data, IGameEventsHandlerDelegate handlerDelegate)
        {
            IxneVia.Client.Core.Capture.Replays.Highlights.Configuration.GameConfig gameConfig = handlerDelegate.HighlightData;

            // verify
            if (gameConfig is null)
            {
                return false;
            }
            // A quick check on the feature set. That set only holds entries without an info block,
            // so info-driven entries never match here.
            if (!gameConfig.IsGEPEventFeatureHasHighlight(data.Feature))
            {
                return false;
            }

            Configuration.HighlightEvent eventData;
            HighlightEventData extraData = null;
            // The lookup key is the (feature, name) pair. Parse sets a missing name to the entry's
            // key, so an entry "kill": {} matches only feature "kill" with name "kill".
            if (!gameConfig.TryGetEventData(data.Feature, data.Name, out eventData))
            {
                return false;
            }

            // GEPEventData takes precedence: when it is set, the raw event data must equal it.
            // Otherwise, when Data is set, the event data must be a string key in Data. When
            // neither is set, the highlight is raised unconditionally.
            if (eventData.GEPEventData != null)
            {
                if (!IsEventDataMatch(data, eventData))
                {
                    // No highlight is raised on a mismatch, but the match still ends if the entry
                    // has trigger_match_end.
                    TriggerMatchEnd(handlerDelegate, eventData, "trigger Match end due to event (without highlight)");
                    return false;
                }
            }
            else if (eventData.Data != null)
            {
                // Data that is not a string, such as a JSON object, leaves extraData null and
                // counts as no match.
                if (data.Data != null && data.Data is string)
                {
                    eventData.Data.TryGetValue((string)data.Data, out extraData);
                }
                if (extraData == null)
                {
                    TriggerMatchEnd(handlerDelegate, eventData, "trigger Match end due to event data (without highlight)");
                    return false;
                }
            }

            NotifyHighlightEvent(handlerDelegate, eventData, extraData);
            return true;
        }

        /// <summary>
        /// Returns true when both sides are absent (configured null or empty, event data null) or
        /// when the event data's ToString() equals the configured string exactly, with
        /// case-sensitive ordinal comparison. For example, configured "" with event data "x" gives
        /// false.
        /// </summary>
        private bool IsEventDataMatch(GameEventsMetaData eventData, Configuration.HighlightEvent highlightData)
        {
            bool highlightDataIsEmptyOrNull = string.IsNullOrEmpty(highlightData.GEPEventData);

            if (eventData.Data is null && !highlightDataIsEmptyOrNull)
            {
                return false;
            }
            if (!(eventData.Data is null) && highlightDataIsEmptyOrNull)
            {
                return false;
            }
            if (!(eventData.Data is null) && eventData.Data.ToString() != highlightData.GEPEventData)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing unless the entry is flagged trigger_match_end. Otherwise it logs the reason
        /// and the event ID, then ends the match with an empty id.
        /// </summary>
        private void TriggerMatchEnd(IGameEventsHandlerDelegate handlerDelegate, Configuration.HighlightEvent eventData, string reason)
        {
            if (!eventData.TiggerMatchEnd)
            {
                return;
            }
            _logger.InfoFormat("{0}: {1}", reason, eventData.ID);
            handlerDelegate.OnMatchEnded("");
        }

        /// <summary>
        /// Handles an info
        /// </summary>
        /// <param name="data">info</param>
        /// <returns></returns>
        protected virtual bool HandleHighlightInfo(OdkV2GameEventsInfo data, IGameEventsHandlerDelegate handlerDelegate)
        {
            if (!handlerDelegate.IsActive || handlerDelegate.HighlightData is null)
            {
                return false;
            }

            HighlightEvent eventData;
            // An info entry matches only when its feature, category, key and value all equal those
            // of the update.
            if (handlerDelegate.HighlightData.TryGetInfoData(data, out eventData))
            {
                NotifyHighlightEvent(handlerDelegate, eventData);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the match_info/match_info/pseudo_match_id triple is handled. A non-empty value
        /// starts a match using that value as its id. A null or empty value ends the match. Both
        /// cases return true, so the info is never also treated as a highlight.
        /// </summary>
        protected virtual bool IsMatchStartEndInfo(OdkV2GameEventsInfo data, IGameEventsHandlerDelegate handlerDelegate)
        {
            // verify
            if (data.feature != "match_info")
            {
                return false;
            }
            if (data.category != "match_info")
            {
                return false;
            }
            if (data.key != "pseudo_match_id")
            {
                return false;
            }


            // pseudo_match_id has a value => match started
            if (!string.IsNullOrEmpty(data.value))
            {
                handlerDelegate.OnMatchStarted(data.value);
            }
            else
            {
                handlerDelegate.OnMatchEnded(data.value);
            }

            return true;
        }

        /// <summary>
        /// Only names matchEnd and match_end under feature "match" end the match. Other names under
        /// "match" return false and go on to highlight handling if the delegate is active.
        /// </summary>
        protected virtual bool HandleMatchFeature(IGameEventsHandlerDelegate handlerDelegate, GameEventsMetaData data)
        {
            // verify
            if (data.Feature != "match")
            {
                return false;
            }

            if (data.Name == "matchEnd" || data.Name=="match_end")
            {
                handlerDelegate.OnMatchEnded("");
                return true;
            }

            // match_start is handled via the info's pseudo_match_id
            return false;
        }

        /// <summary>
        /// Trigger a hightlight event
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="highlightData"></param>
        /// <param name="extraData"></param>
        protected virtual void NotifyHighlightEvent(IGameEventsHandlerDelegate handler, HighlightEvent highlightData, HighlightEventData extraData = null)
        {
            // An event counts as shadow when the entry or the chosen extra data is flagged
            // is_shadow.
            bool ignore = highlightData.Shadow || (extraData != null && extraData.Shadow);

            try
            {
                // skip shadow events
                if (ignore)
                {
                    return;
                }

                // take the timing (from extradata, from configuration, or default)
                Configuration.Timing timing = highlightData.DefaultTiming;
                // Timing comes from the extra data when it has its own timing. Otherwise it is the
                // entry's DefaultTiming, which Parse fills from the game-level timing when the
                // entry has none.
                if (extraData != null && extraData.Timing != null)
                {
                    timing = extraData.Timing;
                }

                // Data carries the extra data's name, which Parse defaults to its key, or else the
                // entry ID. ResetTimer is true if either level sets it.
                handler.OnGameHighlight(
                    new HighlightTriggeredData()
                    {
                        Data = (extraData != null ? extraData.Name : highlightData.ID),
                        FeatureName = highlightData.ID,
                        RecordingTiming = (timing.Clone()),
                        ResetTimer = highlightData.ResetTimer || (extraData != null && extraData.ResetTimer),
                        UTCTime = DateTime.UtcNow
                    });
            }
            finally
            {
                // Runs in finally, so the match-end trigger fires even for shadow events or when
                // OnGameHighlight throws.
                TriggerMatchEnd(handler, highlightData, "trigger Match end due to event");
            }
        }
        #endregion Methods
    }
}
