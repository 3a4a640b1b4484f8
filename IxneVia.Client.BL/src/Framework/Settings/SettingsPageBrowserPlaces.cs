/*
 * Holds the in-app browser's settings: lists of places, history and bookmark items, plus two
 * notifiable flags. The bookmarks bar flag starts true, and the default-bookmarks flag starts
 * false. The lists use plain settings properties, while the flags use notifiable ones. The
 * addTypes override adds the BrowserBookmark and BrowserBookmarkFolder types to the serializer the
 * base page passes in.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Framework.Settings;
using IxneVia.Client.BL.BrowserPlaces;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Framework.Settings
{
    public class SettingsPageBrowserPlaces : SettingsPage
    {
        /// <summary>
        /// Each list setting is given its own new empty list in a field initializer, so every page
        /// instance starts with separate lists and no list is shared between instances.
        /// </summary>
        private readonly SettingsProperty<List<BrowserPlace>> m_BrowserPlaces =
            new SettingsProperty<List<BrowserPlace>>(new List<BrowserPlace>());

        private readonly SettingsProperty<List<BrowserHistory>> m_BrowserHistory =
            new SettingsProperty<List<BrowserHistory>>(new List<BrowserHistory>());

        /// <summary>
        /// The element type is BrowserBookmarkItem, while addTypes registers BrowserBookmark and
        /// BrowserBookmarkFolder. Keep that registration in step if other item types are stored
        /// here.
        /// </summary>
        private readonly SettingsProperty<List<BrowserBookmarkItem>> m_BrowserBookmarksStructure =
            new SettingsProperty<List<BrowserBookmarkItem>>(new List<BrowserBookmarkItem>());

        private readonly NotifiableSettingsProperty<bool> m_IsBookmarksBarShown =
            new NotifiableSettingsProperty<bool>(true);

        private readonly NotifiableSettingsProperty<bool> m_WereDefaultBookmarksAdded =
            new NotifiableSettingsProperty<bool>(false);

        public SettingsPageBrowserPlaces(Dispatcher i_Dispatcher, AppSettingsBase i_AppSettingsBase)
            : base(i_Dispatcher, i_AppSettingsBase)
        {
        }

        /// <summary>
        /// This takes effect only through the base page, which supplies the serializer and decides
        /// when to call it.
        /// </summary>
        protected override void addTypes(XmlSerializer i_Serializer)
        {
            i_Serializer.AddType<BrowserBookmark>();
            i_Serializer.AddType<BrowserBookmarkFolder>();
        }

        public SettingsProperty<List<BrowserPlace>> BrowserPlaces
        {
            get { return m_BrowserPlaces; }
        }

        public SettingsProperty<List<BrowserHistory>> BrowserHistory
        {
            get { return m_BrowserHistory; }
        }

        public SettingsProperty<List<BrowserBookmarkItem>> BrowserBookmarksStructure
        {
            get { return m_BrowserBookmarksStructure; }
        }

        public NotifiableSettingsProperty<bool> IsBookmarksBarShown
        {
            get { return m_IsBookmarksBarShown; }
        }

        public NotifiableSettingsProperty<bool> WereDefaultBookmarksAdded
        {
            get { return m_WereDefaultBookmarksAdded; }
        }
    }
}
