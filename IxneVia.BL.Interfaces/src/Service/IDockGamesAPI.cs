/*
 * Game requests; cancelScanForGames and manuallyAddGame take no callback id, and launchGame names
 * its id parameter differently.
 */
namespace IxneVia.BL.Interfaces.Service
{ 
    public interface IDockGamesAPI
    {
        void getMyGames(long callbackId);

        void scanForGames(long callbackId);
        
        void cancelScanForGames();

        /// <summary>
        /// Games are chosen by an int class id, not by a uid string like apps.
        /// </summary>
        void launchGame(int gameClassID, long id);

        void getCurrentlyPlayedGame(long callbackId);

        void manuallyAddGame();
    }
}
