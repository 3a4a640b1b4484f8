/*
 * Code-behind for the marketplace window. On first load it finds two browser views and the games
 * data grid inside nested control templates, gives each browser a JavaScript engine and a JS API
 * object, and hands both APIs to the view model. The games store page is rebuilt and loaded by
 * browseToGameStore, reached through refreshGamesStore from four places: the initial load, the
 * view model's refresh event, chat connection-status changes, and the buddy list gaining its first
 * non-pending buddy. Buddy-list watching is a chain of subscriptions: connection status, then
 * BuddyListReceivedChanged, then Buddies.CollectionChanged. Closing persists grid sorting and
 * resets view-model state, and CleanUp detaches handlers and disposes the browsers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DataGridWPFToolkit = System.Windows.Controls.DataGrid;
using DataGridColumnWPFToolkit = System.Windows.Controls.DataGridColumn;
using DataGridColumnHeaderWPFToolkit = System.Windows.Controls.Primitives.DataGridColumnHeader;
using DataGridSortingEventArgsWPFToolkit = System.Windows.Controls.DataGridSortingEventArgs;
using System.Windows.Input;
using System.Collections.Specialized;
using System.ComponentModel;

using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Web;

using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.SharedFramework;

using IxneVia.Client.Core.UserControls;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels;
using System.Windows.Media;
using System.Drawing;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Controls;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;
using IxneVia.Client.Core.AttachedProperties;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Data;

namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowMarketplace.xaml
	/// </summary>
	public partial class WindowMarketplace
	{
		#region Private Constants
		const String k_LocalURLPrefix = "http://localfiles.gamestore.example/";
		#endregion

		#region Static Fields
		private static readonly Type s_ThisType = typeof(WindowMarketplace);
		#endregion

		#region Private Fields
		/// <summary>
		/// Both browser fields are set in WindowMarketplace_Loaded from template parts, and CleanUp
		/// disposes and nulls them.
		/// </summary>
		private IBrowserView m_Browser;
		private IBrowserView m_GamesStoreBrowser;
        /// <summary>
        /// Its Sorting event is routed to the view model instead of the grid's own sorting; it is
        /// looked up in the games view template during load and unhooked in CleanUp.
        /// </summary>
        private DataGridWPFToolkit _mMyGamesDataGrid;
		#endregion

		#region Constructor
		public WindowMarketplace()
		{
			InitializeComponent();
			// The Loaded handler removes itself on its first run, so the template lookups, engine
			// setup and subscriptions happen once per window.
			this.Loaded += this.WindowMarketplace_Loaded;
			this.PreviewMouseLeftButtonDown += this.WindowMarketplace_PreviewMouseLeftButtonDown;

			this.Closing += this.WindowMarketplace_Closing;

		}

		/// <summary>
		/// Runs on Closing, before CleanUp. It detaches the refresh event, stops any game detection
		/// in progress, resets the window and manual-detection view models, then persists grid
		/// sorting. Nothing happens when the DataContext is not a WindowMarketplaceViewModel.
		/// </summary>
		private void WindowMarketplace_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			WindowMarketplaceViewModel wm = this.DataContext as WindowMarketplaceViewModel;

			if (wm != null)
			{
				wm.RefreshGameStoreWebBrowser -= this.vm_RefreshGameStoreWebBrowser;

				wm.CancelGameDetectionIfInProgress();
				wm.IsManualDetectionInProgress = false;
				wm.ResetForClosing();

				ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.ManualGameDetectionVM.ResetToInitialState();

				this.saveMyGamesDataGridSortDescriptionsToSettings();
			}
		}

		private void saveMyGamesDataGridSortDescriptionsToSettings()
		{
			WindowMarketplaceViewModel wm = this.DataContext as WindowMarketplaceViewModel;

			if (wm != null)
			{
				wm.SaveMyGamesSortDescriptionsToSettings();
			}
		}

		/// <summary>
		/// The three chat-service unsubscriptions run unconditionally, whichever stage of the
		/// buddy-list chain was reached, so no handler keeps this window referenced from the login
		/// session.
		/// </summary>
		protected override void CleanUp()
		{
			LoginSession.Instance.IxneviaChatService.BuddyListReceivedChanged -= this.IxneviaChatService_BuddyListReceivedChanged;
			LoginSession.Instance.IxneviaChatService.Model.ConnectionStatusChanged -= this.Model_ConnectionStatusChanged;
			LoginSession.Instance.IxneviaChatService.Buddies.CollectionChanged -= this.Buddies_CollectionChanged;

			this.PreviewMouseLeftButtonDown -= this.WindowMarketplace_PreviewMouseLeftButtonDown;

			// Each browser field is nulled after Dispose, so a repeated CleanUp skips it.
			if (m_Browser != null)
			{
				m_Browser.Dispose();
				m_Browser = null;
			}

			if (m_GamesStoreBrowser != null)
			{
				m_GamesStoreBrowser.Dispose();
				m_GamesStoreBrowser = null;
			}

            if (this._mMyGamesDataGrid != null)
            {
                this._mMyGamesDataGrid.Sorting -= this.m_MyGamesDataGrid_Sorting;
                this._mMyGamesDataGrid = null;
            }


            WindowMarketplaceViewModel wm = this.DataContext as WindowMarketplaceViewModel;
            if (wm != null)
            {
                wm.SelectedAddOnURL = null;
            }


			base.CleanUp();
		}
		#endregion	// Constructor

		#region Implementation

		private void WindowMarketplace_Loaded(object sender, RoutedEventArgs e)
		{
			this.Loaded -= this.WindowMarketplace_Loaded;

			// Template parts are nested: the tab control is in the content control's template, and
			// the app browser is in the tab control's template. Each FindName call therefore
			// passes the owner of that template as the templated parent.
			TabControl tabControl = this.ControlMarketplaceWindowContent.Template.FindName("PART_TabControl", ControlMarketplaceWindowContent) as TabControl;

			if (tabControl != null)
			{
				// This direct cast yields null when the part is absent but throws when the part
				// has another type.
				ControlBrowserView controlBrowser = (ControlBrowserView)tabControl.Template.FindName("PART_AppView", tabControl);
				m_Browser = controlBrowser;

				UserControlBrowserWithPreloader controlBrowserWithPreloader = null;
				Control gamesView = this.ControlMarketplaceWindowContent.Template.FindName("ControlMarketplaceControlGamesView", 
														this.ControlMarketplaceWindowContent) as Control;

				if (gamesView != null)
				{
					// The games store browser is the Chromium browser held by the preloader
					// control, not the preloader itself.
					controlBrowserWithPreloader = gamesView.Template.FindName("PART_GamesStoreBrowser", gamesView) 
						as UserControlBrowserWithPreloader;

				    this._mMyGamesDataGrid = gamesView.Template.FindName("PART_MyGamesDataGrid", gamesView) as DataGridWPFToolkit;

                    this._mMyGamesDataGrid.Sorting += this.m_MyGamesDataGrid_Sorting;

				}
					

				if (controlBrowserWithPreloader != null)
				{
					m_GamesStoreBrowser = controlBrowserWithPreloader.BrowserChromium;
				}
				
			}

			// Each browser gets its own JavaScript engine before the JS API objects below are
			// created on the same browsers.
			JavaScriptEngine browserJsEngine = new JavaScriptEngine();
			browserJsEngine.Initialize(m_Browser);

			JavaScriptEngine gamesStoreBrowserJsEngine = new JavaScriptEngine();
			gamesStoreBrowserJsEngine.Initialize(m_GamesStoreBrowser);

			WindowMarketplaceViewModel vm = this.DataContext as WindowMarketplaceViewModel;

			if (vm != null)
			{
				// Selects the featured games category only when none is selected yet, so
				// refreshGamesStore below has a category to read.
				if (vm.SelectedGamesCategoryViewModel == null)
				{
					vm.SwitchToGameCategoryByID(MarketPlaceBaseCategoryPageViewModel.s_CatgoryID_Games_Featured);
				}

				// Both API objects are registered under the same name, one on each browser, and
				// share this view model; ConnectAPIs gives the view model references to both.
				IxneviaMarketplace marketplaceJsAPI = new IxneviaMarketplace(m_Browser, "Marketplace");
				IxneviaGamesStore gamesStoreJsAPI = new IxneviaGamesStore(m_GamesStoreBrowser, "Marketplace");

				marketplaceJsAPI.SetViewModel(vm);
				gamesStoreJsAPI.SetViewModel(vm);

				vm.ConnectAPIs(marketplaceJsAPI, gamesStoreJsAPI);

				vm.RefreshGameStoreWebBrowser += this.vm_RefreshGameStoreWebBrowser;

				// Subscribed with a new delegate instance; CleanUp removes it with a method-group
				// delegate for the same method, and delegate equality makes the two match.
				LoginSession.Instance.IxneviaChatService.Model.ConnectionStatusChanged += new EventHandler(Model_ConnectionStatusChanged);

				// If chat is already connected when the window loads, no status change may follow,
				// so buddy-list watching is checked here directly as well.
				this.connectToBuddyListChangedIfNeeded();

				// this should be called anyway. in case the connection is already connected after this
				this.refreshGamesStore(true);

				vm.WindowProperties.Opacity = 0;


				// Load Sort Descriptions saved previously
				vm.LoadMyGamesSortDescriptionsFromSettings();

				// audit the marketplace view for app and games view
				CommonWindowsManager.AuditWindowView("Marketplace_" + vm.GamesAppsViewState);

                vm.HandleAnalyticsAuditing();

			}
		}

		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Event arguments</param>
		private void m_MyGamesDataGrid_Sorting(object sender, DataGridSortingEventArgsWPFToolkit e)
		{

			// Marking the event handled stops the grid's built-in sort. The view model gets the
			// column's sort member path, its current direction (null when unsorted) and the
			// header's default direction, and applies the new sort itself.
			WindowMarketplaceViewModel wm = this.DataContext as WindowMarketplaceViewModel;

			if (wm != null)
			{
				e.Handled = true;

				DataGridColumnHeaderWPFToolkit header = DataGridExtendedProperties.GetColumnHeaderFromColumn(e.Column, this._mMyGamesDataGrid);

				String sortMemberPath = e.Column.SortMemberPath;
				ListSortDirection? sortDirection = e.Column.SortDirection;
				ListSortDirection defaultSortDirection = DataGridExtendedProperties.GetDefaultSortDirection(header);

				wm.MyGamesDataGrid_SortingEventFired(sortMemberPath, sortDirection, defaultSortDirection);
			}
		}

		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Event arguments</param>
		private void vm_RefreshGameStoreWebBrowser(object sender, EventArgs e)
		{
			// This is a non-initial refresh, so refreshGamesStore also marks the games store
			// guidance layer as handled.
			this.refreshGamesStore(false);
		}

		/// <summary>
		/// Starts the buddy chain only while connected and when no buddy is past pending
		/// authorization. For example, three buddies that are all pending count 0 and the handler
		/// is attached; one accepted buddy counts 1 and nothing is attached.
		/// </summary>
		private void connectToBuddyListChangedIfNeeded()
		{
			if (LoginSession.Instance.IxneviaChatService.Model != null)
			{
				if (LoginSession.Instance.IxneviaChatService.Model.ConnectionStatus == eCSConnectionStatus.Connected)
				{
					int counter = LoginSession.Instance.IxneviaChatService.Buddies.Where(o =>
						{
							return !((o as PurplizerAccountBase).PendingAuthorization);
						}).Count();

					if (counter == 0)
					{
						LoginSession.Instance.IxneviaChatService.BuddyListReceivedChanged += this.IxneviaChatService_BuddyListReceivedChanged;
					}
				}
			}
		}
		


		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Event arguments</param>
		private void IxneviaChatService_BuddyListReceivedChanged(object sender, EventArgs e)
		{
			// Detaches first, so this runs once per subscription. If the received list still has
			// no non-pending buddy, watching moves on to collection changes.
			LoginSession.Instance.IxneviaChatService.BuddyListReceivedChanged -= this.IxneviaChatService_BuddyListReceivedChanged;

			int counter = LoginSession.Instance.IxneviaChatService.Buddies.Where(o =>
					{
						return !((o as PurplizerAccountBase).PendingAuthorization);
					}).Count();

			if (counter == 0)
			{
				LoginSession.Instance.IxneviaChatService.Buddies.CollectionChanged += this.Buddies_CollectionChanged;
			}
		}

		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Event arguments</param>
		private void Buddies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Keeps listening until the first non-pending buddy appears, then stops listening and
			// reloads the store once.
			int counter = LoginSession.Instance.IxneviaChatService.Buddies.Where(o => 
				{
					return !( (o as PurplizerAccountBase).PendingAuthorization);
				}).Count();

			if (counter > 0)
			{
				LoginSession.Instance.IxneviaChatService.Buddies.CollectionChanged -= this.Buddies_CollectionChanged;

				this.refreshGamesStore(false);
			}
		}
		#endregion


		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Event arguments</param>
		private void Model_ConnectionStatusChanged(object sender, EventArgs e)
		{
			// Both Connected and ConnectionError trigger a reload. The reload is queued on the
			// window's Dispatcher, so it runs on the UI thread whichever thread raised the event.
			if (LoginSession.Instance.IxneviaChatService.Model.ConnectionStatus == eCSConnectionStatus.Connected || LoginSession.Instance.IxneviaChatService.Model.ConnectionStatus == eCSConnectionStatus.ConnectionError)
			{
				this.connectToBuddyListChangedIfNeeded();

				this.Dispatcher.BeginInvoke(new Action(delegate()
				{
					this.refreshGamesStore(false);
				}));
			}
		}

		/// <summary>
		/// The Games_MyGames category runs the refresh-stats command and is replaced by an empty
		/// id, so the store loads without a category fragment. Only non-initial refreshes call
		/// GamesStoreGuidanceLayerHandled. Content-ready flags are reset before navigation starts.
		/// </summary>
		private void refreshGamesStore(Boolean i_InitialShow)
		{
			WindowMarketplaceViewModel wm = this.DataContext as WindowMarketplaceViewModel;

			if (wm != null)
			{
				String categoryId = "";
				if (wm.SelectedGamesCategoryViewModel != null)
					categoryId = wm.SelectedGamesCategoryViewModel.ID;

				if (categoryId == "Games_MyGames")
				{
					wm.CommandButtonRefreshStatsClicked.Execute(null);
					categoryId = "";
				}

				wm.ResetIsContentReadyForGamesCategories();

				if (!i_InitialShow)
				{
					wm.GamesStoreGuidanceLayerHandled();
				}

				this.browseToGameStore(categoryId);
			}
			else
			{
				// Without the view model the store is still loaded, with no category.
				this.browseToGameStore("");
			}
		}

		/// <summary>
		/// Builds the query from the partner id and the testing argument. UserName is added only
		/// when stored credentials give a name and the user has not signed out, GuidanceLayer=true
		/// only while that guidance is unhandled, and a category only as a fragment. For example,
		/// partner 5, empty testing, no user, guidance handled and category X give
		/// "?pid=5&amp;Testing=#Category=X".
		/// </summary>
		private void browseToGameStore(String i_CategoryId)
		{
			String autoLoginUsernName = LoginSession.Instance.IxneviaChatService.TryGetAutoLoginUserNameFromStoredCredentials();
			String testing = LoginSession.CommandLineArgumentServerTesting;
			int partnerId = LoginSession.Instance.SettingsManager.PartnerIdObscuredByOverewolf;
			String fullUrl = "http://www.gamestore.example/Appstore/Games.html?pid=" + partnerId + "&Testing=" + testing;

			if (!String.IsNullOrEmpty(autoLoginUsernName) && !SettingsBL.StaticAccounts.DidSignOut_IxneviaChatService.Value)
			{
				fullUrl += "&UserName=" + autoLoginUsernName;
			}

            if (SettingsBL.StaticGuidanceLayer.GuidanceLayer_GamesStoreGuidance_Handled == false)
			{
				fullUrl += "&GuidanceLayer=true";
			}

			if (!String.IsNullOrEmpty(i_CategoryId))
			{
				fullUrl += "#Category=" + i_CategoryId;
			}

			m_GamesStoreBrowser.NavigateTo(fullUrl);

		}

		private static byte[] ImageToByte(System.Drawing.Image img)
		{
			ImageConverter converter = new ImageConverter();
			return (byte[])converter.ConvertTo(img, typeof(byte[]));
		}
		
		/// <summary>
		/// A simple method to get the file type as an ANSI mime type string, currently supporting the most common file types
		/// </summary>
		/// <param name="i_FileExt">file extension in format ".extension"</param>
		private static String getMimeType(String i_FileExt)
		{
			//Get the mime-type of the file
			if (i_FileExt.Length > 0)
				i_FileExt = i_FileExt.Substring(1);

			// The first character is dropped without checking that it is a dot. So ".png" becomes
			// "png" and gives "image/png", and ".jpg" gives "image/jpg". Comparison is
			// case-sensitive, so ".PNG" gives an empty string, as do unknown and empty extensions.
			if (i_FileExt == "jpg" || i_FileExt == "jpeg" || i_FileExt == "bmp" || i_FileExt == "gif" || i_FileExt == "png")
			{
				return "image/" + i_FileExt;
			}
			else if (i_FileExt == "htm" || i_FileExt == "html")
			{
				return "text/html";
			}

			return "";
		}

		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Event arguments</param>
		private void WindowMarketplace_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Clicking gives the window keyboard focus only while the overlay is in the foreground
			// and focus is not already somewhere inside this window.
			if (LoginSession.Instance.OverlayService.Model.InForeground && !this.IsKeyboardFocusWithin)
			{
				Keyboard.Focus(this);
			}
		}
	}

}
