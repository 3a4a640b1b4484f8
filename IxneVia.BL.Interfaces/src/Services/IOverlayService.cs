/*
 * Overlay service contract: a model holding foreground state, a streaming part that looks up
 * encoder IDs by encoder name or returns a default, events for JSON server messages and hash-email
 * candidates, and a candidate search that can include the second alternate.
 */
using System;
using Newtonsoft.Json.Linq;

namespace IxneVia.BL.Interfaces.Services
{
    public interface IOverlayService
    {
        IOverlayModel Model { get; }

        IOverlayServiceStreaming Streaming { get; }

        event EventHandler<EHashCandidateArgs> HashEMailCandidate;
        event EventHandler<JObject> OverlayServerEvent;

        void SearchHSCandidate(bool includeAlt2);
    }

    public interface IOverlayServiceStreaming
    {
        string GetSupportedEncoderId(string encoderName);

        string GetSupportedEnabledEncoderId(string encoderName);

        string GetDefaultEncoderId();
    }
}
