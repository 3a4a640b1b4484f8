using Newtonsoft.Json.Linq;
using IxneVia.Client.Core.Capture.Replays.Highlights.Configuration;
using IxneVia.Client.Core.ODKv2.Games.Events.EventsBus;
using System;

namespace IxneVia.Client.Core.Capture.Replays.Highlights.GameEventsHandlers
{
    /// <summary>
    /// LOL like games handler
    /// </summary>
    internal sealed class LOLHandler : DefaultHandler
    {
        #region ctor
        /// <summary>
        /// Kill and announcer events are parsed from their JSON payloads instead of going through
        /// the generic lookup.
        /// </summary>
        public LOLHandler()
        {        
        }
        #endregion ctor

        #region statics/consts
        private const string kLolGameInfoCategory = "game_info";
        private const string kLolMatchIdKey = "matchId";
        #endregion statics/consts



        /// <summary>
        /// Handles an event
        /// </summary>
        /// <param name="data">event</param>
        /// <returns></returns>
        protected override bool HandleHighlightEvent(GameEventsMetaData data, IGameEventsHandlerDelegate handlerDelegate)
        {
            if (!handlerDelegate.IsActive)
            {
                return false;
            }

            // Kill and announcer are always reported as handled, even when no highlight results.
            if (data.Feature == "kill")
            {
                HandleKillEvent(data, handlerDelegate);
                return true;
            }
            else if (data.Feature == "announcer")
            {
                HandleAnnouncerEvent(data, handlerDelegate);
                return true;
            }

            return base.HandleHighlightEvent(data, handlerDelegate);
        }

        protected override bool IsMatchStartEndInfo(ODKv2API.OdkV2GameEventsInfo data, IGameEventsHandlerDelegate handlerDelegate)
        {
            // verify
            if (!handlerDelegate.HasMatchData)
            {
                if (data.feature != "matchState")
                {
                    return false;
                }
                if (data.category != kLolGameInfoCategory)
                {
                    return false;
                }
                if (data.key != kLolMatchIdKey)
                {
                    return false;
                }

                // pseudo_match_id has a value => match started
                handlerDelegate.OnMatchStarted(data.value);
                return true;
            }
            else
            {
                // match end for LOL is a special event
                // we do not get info that match has been ended. LOL is fully utilizing GEP and send
                // in the same itteration the match end event.
                if (string.IsNullOrEmpty(data.value) &&
                    data.feature == "match_info" &&
                    data.category == "match_info" &&
                    data.key == "pseudo_match_id")
                {
                    handlerDelegate.OnMatchEnded("");
                    return true;
                }
            }


            return false;
        }

        private void HandleAnnouncerEvent(GameEventsMetaData data, IGameEventsHandlerDelegate handlerDelegate)
        {
            try
            {
                GameConfig gameConfig = handlerDelegate.HighlightData;
                if (!gameConfig.IsGEPEventFeatureHasHighlight(data.Feature))
                {
                    return;
                }
                // Payload errors are caught below without logging, so bad JSON just produces no
                // highlight.
                var json = Newtonsoft.Json.Linq.JObject.Parse(data.Data.ToString());

                JToken targetNameToken = json["name"];
                if (targetNameToken is null)
                {
                    return;
                }

                HighlightEvent highlightEvent;
                // The announcer's "name" field is used as the event name in the (feature, name)
                // lookup.
                string targetName = (string)targetNameToken;
                if (!gameConfig.TryGetEventData(data.Feature, targetName, out highlightEvent))
                {
                    return;
                }

                handlerDelegate.OnGameHighlight(
                    new HighlightTriggeredData()
                    {
                        Data = targetName,
                        FeatureName = highlightEvent.ID,
                        RecordingTiming = (highlightEvent.DefaultTiming?.Clone()),
                        UTCTime = DateTime.UtcNow
                    });
            }
            catch
            {
            }
        }

        /// <summary>
        /// I am not a big fan of hard coding those events in here, however for the sake of simplicity let's do it. In the future
        /// we might need to add additional games and it might be a mess
        /// </summary>
        /// <param name="data"></param>
        /// <param name="handlerDelegate"></param>
        /// <returns></returns>
        private void HandleKillEvent(GameEventsMetaData data, IGameEventsHandlerDelegate handlerDelegate)
        {
            try
            {
                // parse the information
                var json = Newtonsoft.Json.Linq.JObject.Parse(data.Data.ToString());
                // The label picks a specific data entry; a label that is not configured falls back
                // to a plain "kill".
                string label = (string)json["label"];

                HighlightEvent highlights;
                // Looked up by the config key "kill", not by GEP feature, so the entry must be
                // named exactly that.
                if (!handlerDelegate.HighlightData.Highlights.TryGetValue("kill", out highlights))
                {
                    return;
                }

                // get the recording timing
                Timing timing = highlights.DefaultTiming;
                HighlightEventData extraData;

                // highlights.Data must be present or this throws and is logged as an error; a
                // matched entry without its own timing keeps the default timing.
                if (highlights.Data.TryGetValue(label, out extraData))
                {
                    timing = extraData.Timing ?? highlights.DefaultTiming;
                }
                else
                {
                    label = "kill";
                }

                handlerDelegate.OnGameHighlight(new HighlightTriggeredData()
                {
                    FeatureName = "kill",
                    Data = label,
                    RecordingTiming = (timing.Clone()),
                    ResetTimer = highlights.ResetTimer,
                    UTCTime = DateTime.UtcNow
                });
            }
            catch (System.Exception ex)
            {
                _logger.Error("LOL handler - LOL kill event error", ex);
            }
        }
    }
}
