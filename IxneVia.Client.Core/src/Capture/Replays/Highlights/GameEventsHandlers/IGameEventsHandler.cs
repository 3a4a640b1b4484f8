/*
 * Declares a handler that receives game events and info updates. Each call comes with a delegate
 * through which the handler reads the highlight configuration and the match state, and reports
 * match start, match end and highlights.
 */
using IxneVia.Client.Core.Capture.Replays.Highlights.Configuration;
using IxneVia.Client.Core.ODKv2.Games.Events.EventsBus;

namespace IxneVia.Client.Core.Capture.Replays.Highlights.GameEventsHandlers
{
    internal interface IGameEventsHandler
    {
        void OnEvent(GameEventsMetaData data, IGameEventsHandlerDelegate handlerDelegate);
        void OnInfo(ODKv2API.OdkV2GameEventsInfo data, IGameEventsHandlerDelegate handlerDelegate);
    }

    internal interface IGameEventsHandlerDelegate
    {
        GameConfig HighlightData { get; }
        bool HasMatchData { get; }
        bool IsActive { get; }
        void OnMatchStarted(string value);
        /// <summary>
        /// value defaults to an empty string, so a handler can end a match without passing one.
        /// </summary>
        void OnMatchEnded(string value = "");
        void OnGameHighlight(HighlightTriggeredData hightlightData);
    }
}
