/*
 * Contract for starting, stopping, splitting and adjusting the volume of streams identified by
 * integer ids, with start and stop events. Also declares a URI-and-title struct and an enum of
 * streaming stages.
 */
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.Core.ODKv2;
using System;

namespace IxneVia.Client.Core.Managers
{
    public interface IStreamingManager
    {
        WatermarkSettings WatermarkSettings { get; set; }
        bool IsStreaming { get; }
        StreamingStage GetStreamingStage(int i_StreamId); 
        void Init(bool delayEncodersInit);
        /// <summary>
        /// The stream id is passed by ref, so the caller provides a variable the call may set; the
        /// int return value is separate from it.
        /// </summary>
        int StartStreaming(StreamParams i_StreamParams,
            ref int i_StreamId);
        bool StopStreaming(int i_StreamId);
        bool SplitVideo(int streamId, ref string error);
        bool ChangeStreamVolume(int i_StreamId, StreamingAudioOptions i_StreamingAudioOptions);
        /// <summary>
        /// The result is nullable, so a lookup can return no parameters.
        /// </summary>
        StreamParams? GetStreamParams(int i_StreamId);
        bool GetRunningStream(out int streamId);
        event EventHandler<SteamingEventArgs> OnStreamingStarted;
        event EventHandler<SteamingEventArgs> OnStreamingStopped;
    }
    
    public struct StreamingInfo
    {
        public Uri StreamUri;
        public string StreamTitle;
    }
    
    /// <summary>
    /// NotStreaming is first, which makes it the default for an unassigned stage.
    /// </summary>
    public enum StreamingStage
    {
        NotStreaming,
        Starting,
        StreamingInGame,
        StreamingDesktop,
    }
}
