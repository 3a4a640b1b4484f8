using System.Collections.Generic;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.BL.Framework.Settings;

namespace IxneVia.Client.BL.Framework.Settings
{
    /// <summary>
    /// Keeps which game each media file belongs to.
    /// </summary>
    public class SettingsPageMedia : SettingsPage
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the SettingsPageMedia
        /// </summary>
        /// <param name="i_Dispatcher">The binding dispatcher</param>
        /// <param name="i_AppSettingsBase">The application settings which this page is part of</param>
        public SettingsPageMedia(System.Windows.Threading.Dispatcher i_Dispatcher, AppSettingsBase i_AppSettingsBase) : base(i_Dispatcher, i_AppSettingsBase)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a list of media paths and the games they belong to
        /// </summary>
        private readonly IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<MediaElementGame>>
            m_MediaElementGames =
                new IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<MediaElementGame>>(
                    new List<MediaElementGame>());

        public IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<MediaElementGame>> MediaElementGames
        {
            get
            {
                return m_MediaElementGames;
            }
        }

        /// <summary>
        /// Registers MediaElementGame with the serializer so lists of it can be written and read
        /// back.
        /// </summary>
        protected override void addTypes(XmlSerializer i_Serializer)
        {
            base.addTypes(i_Serializer);

            i_Serializer.AddType<MediaElementGame>();
        }

        /// <summary>
        /// Removes any existing entry for the path before adding the new one, so each path maps to
        /// one game at most and later calls win.
        /// </summary>
        public void AddUpdatePathGame(string i_Path, int i_Game)
        {
            m_MediaElementGames.Value.RemoveAll(x => x.Path == i_Path);
            m_MediaElementGames.Value.Add(new MediaElementGame
            {
                Path = i_Path,
                GameId = i_Game
            });
        }

        #endregion
    }

    public class MediaElementGame
    {

        /// <summary>
        /// The media element's path
        /// </summary>
        public string Path;

        /// <summary>
        /// The id of the game the media file belongs to.
        /// </summary>
        public int GameId;
    }

}
