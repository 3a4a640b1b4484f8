using Newtonsoft.Json;
using Ixnevia.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.Core.Capture.Replays.Highlights.Configuration
{
    /// <summary>
    /// Configuration of a specific game
    /// </summary>
    public class GameConfig
    {
        #region serializable members
        [JsonProperty("timing")]
        public Timing DefaultTiming { get; set; }

        [JsonProperty("events")]
        public Dictionary<string, HighlightEvent> Highlights { get; private set; }

        [JsonProperty("is_native")]
        public bool IsNative { get; private set; }

        [JsonProperty("match_start")]
        public string MatchStartEvent { get; private set; }

        [JsonProperty("match_end")]
        public string MatchEndEvent { get; private set; }

        #endregion serializable members

        #region temporary members


        /// <summary>
        /// For non "native" GEP events (e.g. such that comes with the GEP total api mapped to feature/names) we use "Hash" to quicky idenify the event
        /// That hash has to hold the "feature" and the "name".
        /// e.g. LOL has 2 events that we observe "kill" which has the names "HS" and "kill"
        /// healthState has different names (see the json).
        /// </summary>
        private HashSet<string> _gepEventsFeatures;
        /// <summary>
        /// Keyed by (feature, name). For example, ("kill","HS") and ("kill","kill") both sit under
        /// the one feature "kill".
        /// </summary>
        private Dictionary<Tuple<string, string>, HighlightEvent> _gepEventsToHighlightsEvent;
        /// <summary>
        /// Info-driven events are kept apart and matched by a linear scan.
        /// </summary>
        private HashSet<HighlightEvent> _gepInfoUppdateToHighlightsEvent;
        #endregion temporary members

        #region methods

        #region ctor
        /// <summary>
        /// need to call it for a game config data to be built.
        /// This is to be called once we deserialize a config file 
        /// </summary>
        public void ParseData()
        {
            // Runs only once; a second call keeps the lookups already built.
            if (_gepEventsToHighlightsEvent is null == false)
            {
                return;
            }

            _gepEventsFeatures = new HashSet<string>();
            _gepEventsToHighlightsEvent = new Dictionary<Tuple<string, string>, HighlightEvent>();
            _gepInfoUppdateToHighlightsEvent = new HashSet<HighlightEvent>();

            // Highlights must be non-null or this throws, which the loader catches per game.
            foreach (KeyValuePair<string, HighlightEvent> item in Highlights)
            {
                item.Value.Parse(item.Key, DefaultTiming);
                if (!(item.Value.GEPUpdateInfo is null))
                {
                    _gepInfoUppdateToHighlightsEvent.Add(item.Value);
                    continue;
                }

                var key = new Tuple<string, string>(item.Value.GEPEventFeature, item.Value.GEPEventName);
                // notice that more than one event name might be associated with the same feature
                _gepEventsFeatures.Add(item.Value.GEPEventFeature);
                // Add throws on a duplicate (feature, name) pair, which stops the rest of this
                // game's events from being indexed.
                _gepEventsToHighlightsEvent.Add(key, item.Value);
            }
        }
        #endregion ctor

        /// <summary>
        /// helper method, check if the configuration contains a feature
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        public bool ContainsFeature(string feature)
        {
            return (Highlights.ContainsKey(feature));
        }

        /// <summary>
        /// helper method, check if the configuration contains a list of features
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        public bool ContainsFeatures(IEnumerable<string> features)
        {
            try
            {
                // Returns true when any given feature is a config key; a null list is caught and
                // gives false.
                return !string.IsNullOrEmpty(features.FirstOrDefault(x => Highlights.ContainsKey(x)));
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Test if the a specific GEP feature has highlights
        /// </summary>
        /// <param name="feture"></param>
        /// <returns></returns>
        public bool IsGEPEventFeatureHasHighlight(string gepFeature)
        {
            // Before ParseData this reports no highlights rather than throwing.
            if (_gepEventsFeatures is null)
            {
                return false;
            }
            return _gepEventsFeatures.Contains(gepFeature);
        }

        /// <summary>
        /// Test if an event has a highlights defintion
        /// </summary>
        /// <param name="feture"></param>
        /// <returns></returns>
        public bool TryGetEventData(string feature, string name, out HighlightEvent eventData)
        {
            eventData = null;
            if (_gepEventsToHighlightsEvent is null)
            {
                return false;
            }
            return _gepEventsToHighlightsEvent.TryGetValue(new Tuple<string, string>(feature, name), out eventData);
        }


        /// <summary>
        /// Test if an info has a highlights defintion
        /// </summary>
        /// <param name="feture"></param>
        /// <returns></returns>
        public bool TryGetInfoData(ODKv2API.OdkV2GameEventsInfo GEPUpdateInfo, out HighlightEvent eventData)
        {
            eventData = null;

            if (_gepInfoUppdateToHighlightsEvent is null || _gepInfoUppdateToHighlightsEvent.Count==0)
            {
                return false;
            }

            // The first match wins when several info entries are identical.
            eventData = _gepInfoUppdateToHighlightsEvent.FirstOrDefault(x => 
                (x.GEPUpdateInfo!=null) && 
                x.GEPUpdateInfo.value==GEPUpdateInfo.value &&
                x.GEPUpdateInfo.category == GEPUpdateInfo.category &&
                x.GEPUpdateInfo.feature == GEPUpdateInfo.feature &&
                x.GEPUpdateInfo.key == GEPUpdateInfo.key);
            return (eventData!=null);
        }
        #endregion methods
    }
}
