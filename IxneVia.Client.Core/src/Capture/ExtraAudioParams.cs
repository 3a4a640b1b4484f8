using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.OverlayAdapters;

namespace IxneVia.Client.Core.Capture
{
    /// <summary>
    /// The audio options beyond the fixed ones that a capture hands to the overlay engine (as the
    /// audio options' extra JSON): each source on its own track, and the game whose sound is taken.
    /// </summary>
    public class ExtraAudioParams
    {
        public bool SeparateTracks { get; set; }

        /// <summary>The game's process; 0 when no game runs.</summary>
        public uint GameProcessId { get; set; }

        /// <summary>
        /// From an app's audio request and the game being played; the game of the options built
        /// before is kept when none is played now.
        /// </summary>
        public static ExtraAudioParams FromAudioSettings(ODKv2API.StreamAudioOptions audio, StreamingAudioOptions previous, GameInfo gameInfo)
        {
            var previousExtra = previous?.Options as ExtraAudioParams;
            return new ExtraAudioParams
            {
                SeparateTracks = audio.separate_tracks,
                GameProcessId = gameInfo?.ProcessID ?? previousExtra?.GameProcessId ?? 0,
            };
        }
    }
}
