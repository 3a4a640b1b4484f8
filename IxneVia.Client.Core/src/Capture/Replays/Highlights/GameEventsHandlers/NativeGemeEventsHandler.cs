/*
 * Handles native games, where match start and end come from the event names configured as
 * match_start and match_end rather than from GEP match features.
 */
using IxneVia.Client.Core.Capture.Replays.Highlights.Configuration;
using IxneVia.Client.Core.ODKv2.Games.Events.EventsBus;
using System;

namespace IxneVia.Client.Core.Capture.Replays.Highlights.GameEventsHandlers
{
    /// <summary>
    /// Native game's capture handler, when we create an internal API to be under "topic"
    /// </summary>
    internal sealed class NativeGemeEventsHandler : DefaultHandler
    {
        #region ctor
        public NativeGemeEventsHandler()
        {        
        }
        #endregion ctor

        /// <summary>
        /// Only the event name is compared, not its feature. A start is accepted even while a match
        /// is running, but an end needs HasMatchData.
        /// </summary>
        protected override bool HandleMatchFeature(IGameEventsHandlerDelegate handlerDelegate, GameEventsMetaData data)
        {
            if (handlerDelegate.HighlightData.MatchStartEvent == data.Name)
            {
                // Each start gets a freshly generated GUID as its match id.
                handlerDelegate.OnMatchStarted(Guid.NewGuid().ToString());
                return true;
            }
            else if (handlerDelegate.HasMatchData && handlerDelegate.HighlightData.MatchEndEvent == data.Name)
            {
                handlerDelegate.OnMatchEnded("");
                return true;
            }

            // Events that are not start or end events go on to highlight handling.
            return false;
        }
    }
}
