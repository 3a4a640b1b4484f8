using IxneVia.Client.BL.OverlayAdapters;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// One capture (recording, stream or replay) as the overlay engine is asked to run it: the
    /// kind, the video and audio options, and the quota of the app's media folder.
    /// </summary>
    public struct StreamParams
    {
        public eStreamType StreamType;

        public StreamingVideoOptions VideoOptions;

        public StreamingAudioOptions AudioOptions;

        public ODKv2API.StreamQuotaParams Quota;
    }
}
