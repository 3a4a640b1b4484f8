/*
 * Answers the store page's request for the list of installed games. Run calls myGamesDataReceived
 * and turns any exception into a failure object whose code is the exception message. Entries from
 * the games manager that are null or lack GameInfo are skipped with a warning. The rest are keyed
 * by game class id, so each class appears once and a later entry replaces an earlier one. The
 * dictionary's values are copied to an array and sent with status true.
 */
using System;
using System.Collections.Generic;
using ODKv2API;
using IxneVia.BL.Interfaces.Service.Store;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.Core.ODKv2.Store.Handlers
{
    public class StoreApiGetInstalledGamesHandler
    {
        #region Members

        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        #endregion

        #region Public methods

        public void Run(JSFunctionDescriptor callback)
        {
            try
            {
                myGamesDataReceived(callback);
            }
            catch (Exception ex)
            {
                callback?.Invoke(new { status = false, message = "error", code = ex.Message });
            }
        }

        private void myGamesDataReceived(JSFunctionDescriptor callback)
        {
            // A null callback is logged here, so Run's catch never sees it and nothing is sent.
            if (callback == null)
            {
                s_Logger.LogError("Called myGamesDataReceived when the callback is null.");
                return;
            }

            List<InstalledGameInfo> installedGames = LoginSession.Instance.GamesManager.GetInstalledGamesInfo();

            // The capacity falls back to 0 when the manager returns null; that case ends as a
            // successful answer with an empty array.
            Dictionary<int, InstalledGameData> retList = new Dictionary<int, InstalledGameData>(installedGames?.Count ?? 0);
            if (installedGames != null)
            {
                foreach (var installedGame in installedGames)
                {
                    if (installedGame == null || installedGame.GameInfo == null)
                    {
                        s_Logger.LogWarning("a value from IntalledGames was null.");
                        continue;
                    }

                    var gameInfo = installedGame.GameInfo;
                    var installedGameData = new InstalledGameData
                    {
                        GameId = gameInfo.GetGameClassId(),
                        GameName = gameInfo.GameTitle,
                        GameGenres = gameInfo.GameGenres
                    };
                    // Two installed entries of one game class (its 32- and 64-bit builds) list it once.
                    retList[installedGameData.GameId] = installedGameData;
                }
            }

            // With entries for classes 10, 10 and 20, the array has two items, and the class-10
            // item is built from the later entry.
            var result = new InstalledGameData[retList.Count];
            retList.Values.CopyTo(result, 0);
            
            callback?.Invoke(new { status = true, message = "success", data = result });
        }

        #endregion
    }
}
