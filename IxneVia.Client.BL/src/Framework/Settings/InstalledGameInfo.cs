/*
 * Stores the saved record of one installed game: its IDs, process and launcher paths, launcher
 * parameters, last verification time and how it was added. The GameInfo property looks up the full
 * game description by GameInfoID through the login session's games manager and keeps it in a field
 * that serialization skips.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Framework.Settings
{
    public class InstalledGameInfo
    {
        [NonSerialized] private GameInfo m_GameInfo;
        public int GameInfoClassID { get; set; }
        public int GameInfoID { get; set; }
        public string ProcessPath { get; set; }
        public string LauncherPath { get; set; }
        public string LauncherCommandLineParams { get; set; }
        public DateTime LastTimeVerified { get; set; }
        public bool ManuallyAdded { get; set; }
        public bool WasAutoAddedByProcessDetection { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public GameInfo GameInfo
        {
            get
            {
                // A null lookup result is not kept, so the lookup repeats on each read until it
                // returns a value. Once a value is kept, it is not refreshed if GameInfoID changes
                // later.
                if (m_GameInfo == null)
                {
                    m_GameInfo = LoginSession.Instance.GamesManager.GetGameInfoByID(GameInfoID);
                }

                return m_GameInfo;
            }
        }
    }
}
