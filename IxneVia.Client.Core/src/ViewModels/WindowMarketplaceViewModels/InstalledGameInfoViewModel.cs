/*
 * Wraps an installed-game record so a UI can bind to it. Most values are held locally, but the
 * title comes from the wrapped record whenever one was supplied. Setters raise PropertyChanged,
 * and the event is queued onto the subscriber's dispatcher when it is raised from another thread.
 * Instances sort by title.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using IxneVia.Client.BL.Framework.Settings;
using System.Windows.Media;
using System.Windows.Threading;
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels
{
    public class InstalledGameInfoViewModel : INotifyPropertyChanged, IComparable, IComparable<InstalledGameInfoViewModel>
    {
        #region Members
        /// <summary>
        /// Set only by the constructor. When it is non-null, Title ignores any value stored in
        /// m_Title.
        /// </summary>
        private InstalledGameInfo m_InstalledGameInfoObj = null;
        private string m_Title;
        private DateTime m_LastPlayed;
        private bool m_IsCurrentlyPlayedByLoggedInUser;
        private TimeSpan m_TotalPlaytime;
        private bool m_HasDockShortcut;
        private ObservableCollection<PlayingUserViewModel> m_FriendsNowPlaying = null;
        #endregion // Members

        #region Constructors

        public InstalledGameInfoViewModel(InstalledGameInfo i_InstalledGameInfo)
        {
            m_InstalledGameInfoObj = i_InstalledGameInfo;
        }
        #endregion // Constructors

        #region Properties
        public Int32 GameClassID
        {
            get { return m_InstalledGameInfoObj.GameInfoClassID; }
        }

        /// <summary>
        /// This auto-property raises no PropertyChanged, so a binding shows only the value present
        /// when it first reads it.
        /// </summary>
        public ImageSource Icon { get; set; }
    
        /// <summary>
        /// When a record is wrapped, a value set here is stored but never returned. The setter also
        /// raises no change notification.
        /// </summary>
        public String Title
        {
            get
            {
                if (m_InstalledGameInfoObj != null)
                {
                    return m_InstalledGameInfoObj.GameInfo.GameTitle;
                }
                return m_Title;
            }
            set 
            {
                m_Title = value;
            }
        }

        /// <summary>
        /// Unlike the other setters, this one notifies on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public DateTime LastPlayed
        {
            get { return m_LastPlayed; }
            set
            {
                m_LastPlayed = value;
                onPropertyChanged("LastPlayed");
            }
        }

        public bool IsCurrentlyPlayedByLoggedInUser
        {
            get { return m_IsCurrentlyPlayedByLoggedInUser; }
            set
            {
                if (m_IsCurrentlyPlayedByLoggedInUser != value)
                {
                    m_IsCurrentlyPlayedByLoggedInUser = value;
                    onPropertyChanged("IsCurrentlyPlayedByLoggedInUser");
                }
            }
        }

        public TimeSpan TotalPlaytime
        {
            get { return m_TotalPlaytime; }
            set
            {
                if (m_TotalPlaytime != value)
                {
                    m_TotalPlaytime = value;
                    onPropertyChanged("TotalPlaytime");
                }
            }
        }

        public bool HasDockShortcut
        {
            get { return m_HasDockShortcut; }
            set
            {
                if (m_HasDockShortcut != value)
                {
                    m_HasDockShortcut = value;
                    onPropertyChanged("HasDockShortcut");
                }
            }
        }

        /// <summary>
        /// Replacing the collection also notifies FriendsNowPlayingCount, because that count is
        /// derived from it. Adding or removing items in the same collection raises neither
        /// notification from this class.
        /// </summary>
        public ObservableCollection<PlayingUserViewModel> FriendsNowPlaying
        {
            get { return m_FriendsNowPlaying; }
            set
            {
                if (m_FriendsNowPlaying != value)
                {
                    m_FriendsNowPlaying = value;
                    onPropertyChanged("FriendsNowPlaying");
                    onPropertyChanged("FriendsNowPlayingCount");
                }
            }
        }

        /// <summary>
        /// Returns 0 while no collection has been assigned.
        /// </summary>
        public int FriendsNowPlayingCount
        {
            get 
            {
                if (FriendsNowPlaying == null)
                {
                    return 0;
                }
                return FriendsNowPlaying.Count;
            }
        }
        #endregion // Properties

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// PropertyChanged.Target is the target of the last handler subscribed. If that target is a
        /// DispatcherObject and the caller is not on its thread, the whole delegate is queued with
        /// BeginInvoke and runs later. Otherwise every handler runs synchronously on the calling
        /// thread. For example, a setter called from a worker thread with a WPF control subscribed
        /// last is queued onto that control's dispatcher.
        /// </summary>
        protected virtual void onPropertyChanged(string propertyName)
        {
			if (PropertyChanged != null)
            {
				DispatcherObject dpo =
					PropertyChanged.Target as DispatcherObject;
				PropertyChangedEventArgs pcea = new PropertyChangedEventArgs(propertyName);

				if (dpo != null && !dpo.Dispatcher.CheckAccess())
					dpo.Dispatcher.BeginInvoke(PropertyChanged, this, pcea);
				else
					PropertyChanged(this, pcea);
            }
        }

        #region IComparable Implementation
        /// <summary>
        /// A null argument returns -1, so this instance sorts before null. Otherwise the result
        /// follows string.CompareTo on the titles: "Alpha" against "Beta" gives a negative value.
        /// </summary>
        public int CompareTo(InstalledGameInfoViewModel other)
        {
            if (other == null)
                return -1;

            return Title.CompareTo(other.Title);
        }

        /// <summary>
        /// Any argument that is not an InstalledGameInfoViewModel, including null, gives -1, the
        /// same as the generic overload's null case.
        /// </summary>
        public int CompareTo(object obj)
        {
            InstalledGameInfoViewModel other = obj as InstalledGameInfoViewModel;
            if (other == null)
                return -1;

            return Title.CompareTo(other.Title);
        }
        #endregion
    }
}
