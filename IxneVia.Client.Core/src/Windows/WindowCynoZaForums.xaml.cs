/*
 * Shows a forum browser window whose start page depends on the game being played. A static table
 * maps each entry's list of game IDs to a display title and a forum URL. The constructor looks up
 * the currently played game's ID in that table to set BrowserHomePage, falling back to the first
 * entry's URL, and then fills Homepages with every title. When a title is picked through
 * SelectedHompage, the change callback maps it back to a URL and navigates there. Both lookups
 * take the first matching entry, so if an ID or title appears twice only the earlier entry is
 * used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.UserControls;
using IxneVia.Client.BL;



namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Interaction logic for WindowCynoZaForums.xaml
    /// </summary>
    public partial class WindowCynoZaForums : WindowWebAppBase
    {
        #region Private Properties
        /// <summary>
        /// Declared ahead of the dependency property fields because static initializers run in
        /// textual order; placed after them, it would still be null when Register receives it as
        /// the owner type.
        /// </summary>
        private static readonly Type s_ThisType = typeof(WindowCynoZaForums);

        /// <summary>
        /// Shared by all instances; the order of entries sets the order of titles in Homepages and
        /// decides which entry wins a duplicate ID or title.
        /// </summary>
        private static readonly List<GameUIInfo> s_GamesUIInfo = new List<GameUIInfo>()
        {
            new GameUIInfo()
            {
                // An entry may list several IDs, as the third one does, so more than one game ID
                // resolves to the same forum.
                GameIDs = new List<string>() { "56151" },
                Title = "Allods Forum",
                ForumURL = "http://first-game.board.example/"
            },

            new GameUIInfo()
            {
                GameIDs = new List<string>() { "65921" },
                Title = "Rappelz Forum",
                ForumURL = "http://second-game.board.example/"
            },

            new GameUIInfo()
            {
                GameIDs = new List<string>() { "17541", "17542" },
                Title = "Flyff Forum",
                ForumURL = "http://third-game.board.example/"
            },

            new GameUIInfo()
            {
                GameIDs = new List<string>() { "74781" },
                Title = "Sevencore Forum",
                ForumURL = "http://fourth-game.board.example/"
            }
        };
        #endregion

        #region Public Methods
        public WindowCynoZaForums()
        {
            InitializeComponent();
            // Skipped in the designer, so the designer never queries the login session.
            if (!UIHelper.IsInDesignTime)
            {
                selectHompageAccordingToGamePlayed();
                initializeHomepagesCollection();
            }
        }
        #endregion

        #region Private Methods
        private void selectHompageAccordingToGamePlayed()
        {
            // Null when no game is being played; then, or when the ID has no table entry, homepage
            // stays null and the fallback below applies.
            var playedGame = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
            string homepage = null;
            if (playedGame != null)
            {
                homepage = getForumURLByGameID(playedGame.ID.ToString());
            }
 
            // Example: a played game with ID 17542 matches the third entry, while an ID missing
            // from the table falls back to the entry listing 56151.
            BrowserHomePage = homepage != null ? homepage : getForumURLByGameID("56151"); //Allods
        }

        /// <summary>
        /// IDs are matched as exact strings against each entry's GameIDs, which is why the caller
        /// converts the numeric ID with ToString first.
        /// </summary>
        private static string getForumURLByGameID(string i_GameID)
        {
            //Get game ui info by game id
            GameUIInfo gameUIInfo = s_GamesUIInfo.Find((gameUiInfo) => gameUiInfo.GameIDs.Contains(i_GameID));
            if (gameUIInfo == null)
            {
                return null;
            }
            return gameUIInfo.ForumURL; 
        }

        private static string getForumURLByUIInfoTitle(string i_GameUIInfoTitle)
        {
            // string.Equals here is ordinal and case-sensitive, so it matches only the exact
            // titles that were put into Homepages.
            GameUIInfo gameUIInfo = s_GamesUIInfo.Find((gameUiInfo) => gameUiInfo.Title.Equals(i_GameUIInfoTitle));
            if (gameUIInfo == null)
            {
                return null;
            }
            return gameUIInfo.ForumURL;
        }

        private void initializeHomepagesCollection()
        {
            // A new collection is assigned rather than the old one being cleared, so bindings see
            // the property change; titles are added in table order.
            Homepages = new ObservableCollection<string>();
            foreach (var gameUiInfo in s_GamesUIInfo)
            {
                Homepages.Add(gameUiInfo.Title);
            }
        }

        public ObservableCollection<string> Homepages
        {
            get { return (ObservableCollection<string>)GetValue(HomepagesProperty); }
            set { SetValue(HomepagesProperty, value); }
        }

        public string SelectedHompage
        {
            get { return (string)GetValue(SelectedHompageProperty); }
            set { SetValue(SelectedHompageProperty, value); }
        }

        private static void SelectedHompage_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowCynoZaForums window = d as WindowCynoZaForums;
            // A cleared or empty selection is ignored and the current page stays; otherwise the
            // title is turned back into a URL and the browser navigates to it.
            if (!string.IsNullOrEmpty(window.SelectedHompage))
            {
                window.BrowserHomePage = getForumURLByUIInfoTitle(window.SelectedHompage);
                window.GotoHomepage();
            }
        }

        public static readonly DependencyProperty HomepagesProperty =
            DependencyProperty.Register("Homepages", typeof(ObservableCollection<string>), s_ThisType);

        /// <summary>
        /// The metadata attaches the change callback, and that callback is what turns a selection
        /// in the UI into navigation.
        /// </summary>
        public static readonly DependencyProperty SelectedHompageProperty =
            DependencyProperty.Register("SelectedHompage", typeof(string), s_ThisType, new PropertyMetadata(SelectedHompage_Changed));
        #endregion
    }

    /// <summary>
    /// Plain data holder for one table row; none of its properties are validated.
    /// </summary>
    public class GameUIInfo
    {
        public List<string> GameIDs { get; set; }
        public string Title { get; set; }
        public string ForumURL { get; set; }
    }
}
