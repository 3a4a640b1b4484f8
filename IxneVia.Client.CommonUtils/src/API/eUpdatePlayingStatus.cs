/*
 * Enumerates three playing-status updates: starting, continuing and ending play.
 */
namespace IxneVia.Client.API
{
    public enum eUpdatePlayingStatus
    {
        StartPlaying,
        StillPlaying,
        EndPlaying
    }
}
