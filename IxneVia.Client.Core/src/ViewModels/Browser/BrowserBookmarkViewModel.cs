/*
 * Presents one bookmark model as a WPF view model whose title, favicon and full URL mirror the
 * bookmark and its place. The constructor copies the three values once, then subscribes to
 * property-change events on the bookmark and on its place, so each later change refreshes only the
 * matching value. Dispose removes those subscriptions. Four lazily built commands forward user
 * actions: deleting goes through the login session's places manager, opening goes either to a
 * given tab or to the browser manager, and editing goes to the browser view model's modal.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using IxneVia.Client.Core.Browser;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Data;
using IxneVia.Client.BL;
using IxneVia.Client.BL.BrowserPlaces;

namespace IxneVia.Client.Core.ViewModels.Browser
{
    public class BrowserBookmarkViewModel : BrowserBookmarkItemViewModel
    {
        #region Fields

        // Dependency properties
        private static readonly Type s_ThisType = typeof(BrowserBookmarkViewModel);
        /// <summary>
        /// Favicon and FullUrl are dependency properties so that bindings see changes. They are
        /// registered without a default value, so they stay null until the constructor fills them.
        /// </summary>
        public static readonly DependencyProperty FaviconProperty = DependencyProperty.Register(
            nameof(Favicon), typeof(ImageSource), s_ThisType);

        public static readonly DependencyProperty FullUrlProperty = DependencyProperty.Register(
            nameof(FullUrl), typeof(string), s_ThisType);

        /// <summary>
        /// Each command field stays null until its property is first read, and then holds the same
        /// instance for every later read.
        /// </summary>
        private ICommand m_DeleteCommand = null;
        private ICommand m_OpenInCurrentTabCommand = null;
        private ICommand m_OpenInNewTabCommand = null;
        private ICommand m_ShowEditBookmarkModalViewCommand = null;

        /// <summary>
        /// The wrapped bookmark, also handed to the base constructor. Every refresh and command
        /// reads from it.
        /// </summary>
        private BrowserBookmark m_Model = null;
        #endregion

        #region Properties

        public ICommand DeleteCommand
        {
            get
            {
                if (m_DeleteCommand == null)
                {
                    m_DeleteCommand = new RelayCommand(DeleteExecuted);
                }
                return m_DeleteCommand;
            }
        }

        public ICommand OpenInCurrentTabCommand
        {
            get
            {
                if (m_OpenInCurrentTabCommand == null)
                {
                    m_OpenInCurrentTabCommand = new RelayCommand(OpenInCurrentTabExecuted);
                }
                return m_OpenInCurrentTabCommand;
            }
        }

        public ICommand OpenInNewTabCommand
        {
            get
            {
                if (m_OpenInNewTabCommand == null)
                {
                    m_OpenInNewTabCommand = new RelayCommand(OpenInNewTabExecuted);
                }
                return m_OpenInNewTabCommand;
            }
        }

        public ICommand ShowEditBookmarkModalViewCommand
        {
            get
            {
                if (m_ShowEditBookmarkModalViewCommand == null)
                {
                    m_ShowEditBookmarkModalViewCommand = new RelayCommand(ShowEditBookmarkModalViewExecuted);
                }
                return m_ShowEditBookmarkModalViewCommand;
            }
        }

        public ImageSource Favicon
        {
            get { return (ImageSource)GetValue(FaviconProperty); }
            set { SetValue(FaviconProperty, value); }
        }

        public string FullUrl
        {
            get { return (string)GetValue(FullUrlProperty); }
            set { SetValue(FullUrlProperty, value); }
        }

        #endregion

        #region Methods

        private void DeleteExecuted(object i_Param)
        {
            // Deletion is by the model's id, through the session-wide places manager.
            LoginSession.Instance.BrowserPlacesManager.Unbookmark(m_Model.Id);
        }

        private void OpenInCurrentTabExecuted(object i_Param)
        {
            // The command parameter must be the target tab's view model; any other value,
            // including null, makes the command do nothing.
            if (i_Param is BrowserTabViewModel tabViewModel)
            {
                // Reads the URL straight from the model's place, not from the bound FullUrl
                // property.
                tabViewModel.NavigateByAddressText(m_Model.Place.FullUrl, false);
            }
        }

        private void OpenInNewTabExecuted()
        {
            // Unlike the current-tab command, this uses the FullUrl property and takes no command
            // parameter.
            WindowsManager.Instance.BrowserManagerObj.OpenUrl_OMT(FullUrl, null, false, false, "", true, default(BrowserTabExtraData?));
        }

        private void ShowEditBookmarkModalViewExecuted()
        {
            ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.BrowserVM.
                ShowEditBookmarkModalView(this);
        }

        #endregion

        #region Constructor

        public BrowserBookmarkViewModel(BrowserBookmark i_BrowserBookmark)
            : base(i_BrowserBookmark)
        {
            m_Model = i_BrowserBookmark;

            // The initial values are set here; the subscriptions below only cover changes made
            // after this point.
            refreshTitleByModel();
            refreshFaviconByModel();
            refreshFullUrlByModel();

            registerModelChangedEvents();
        }

        private void registerModelChangedEvents()
        {
            // While subscribed, the model and its place hold references to this view model through
            // these handlers, so Dispose must run to detach them.
            m_Model.PropertyChanged += m_Model_PropertyChanged;
            m_Model.Place.PropertyChanged += Place_PropertyChanged;
        }

        private void unregisterModelChangedEvents()
        {
            m_Model.PropertyChanged -= m_Model_PropertyChanged;
            m_Model.Place.PropertyChanged -= Place_PropertyChanged;
        }

        private void Place_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any other place property name is ignored.
            if (e.PropertyName == nameof(BrowserPlace.FaviconUrl))
            {
                refreshFaviconByModel();
            }
            else if (e.PropertyName == nameof(BrowserPlace.FullUrl))
            {
                refreshFullUrlByModel();
            }
        }

        private void m_Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BrowserBookmarkItem.ActualTitle))
            {
                refreshTitleByModel();
            }
        }

        #endregion

        #region Virtual Methods

        private void refreshTitleByModel()
        {
            Title = m_Model.ActualTitle;
        }

        private async void refreshFaviconByModel()
        {
            Bitmap faviconBitmap = null;
            // The default icon is shown at once, so the image is not left empty while no favicon
            // URL exists or the fetch is still running.
            Favicon = BrowserTabViewModel.s_DefaultIcon;

            // A null favicon URL keeps the default icon and skips the fetch entirely.
            if (m_Model.Place.FaviconUrl == null)
            {
                return;
            }

            faviconBitmap = await BrowserPlacesManager.FetchFaviconForUrlOrDefaultAsync(m_Model.Place.FaviconUrl);

            try
            {
                // If turning the fetched bitmap into an image source throws, the catch below
                // restores the default icon.
                Favicon = BrowserTabViewModel.GenerateFaviconImageSourceFromBitmap(faviconBitmap);
            }
            catch
            {
                Favicon = BrowserTabViewModel.s_DefaultIcon;
            }
        }

        private void refreshFullUrlByModel()
        {
            FullUrl = m_Model.Place.FullUrl;
        }

        /// <summary>
        /// Only detaches the model and place events registered in the constructor.
        /// </summary>
        public override void Dispose()
        {
            unregisterModelChangedEvents();
        }

        #endregion
    }
}
