/*
 * Declares a check that reports whether a game class id is detected.
 */
namespace IxneVia.Client.BL.Managers
{
    public interface IGameDetectionProvider
    {
        bool DetectGame(int gameClassId);
    }
}
