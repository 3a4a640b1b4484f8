/*
 * Drives a marketplace category page that takes a package query result, turns its packages into
 * add-on view models, and shows a loading indication while content is pending. Assigning
 * PackageQueryResult subscribes to its PropertyChanged and starts a 500 ms dispatcher timer. The
 * first notification either builds the add-on collection (on "Packages") or shows a connection
 * error (on an Error "State"), and then detaches the result. While the timer runs, each tick
 * re-evaluates the loading flag from IsContentReady until ten seconds have passed since the last
 * restart. DownloadMissingImages restarts the same timer and requests images for add-ons that are
 * not ready.
 */
using IxneVia.Client.BL;
using ODKAdapters = IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace IxneVia.Client.Core.ViewModels
{
	public class MarketPlaceAppsCategoryPageViewModel : MarketPlaceBaseCategoryPageViewModel, IMarketPlacePageViewModel
	{
		public bool IsContentReady
		{
			get
			{
				// Latches: once any collection has been assigned, the flag stays true even if
				// AddOnsViewModels is later set back to null, and assignments through the setter
				// are ignored.
				if (!m_IsContentReady && AddOnsViewModels != null) m_IsContentReady = true;
				return m_IsContentReady;
			}
			set
			{
				// Do Nothing
			}
		}

		//
		// Dependency Properties
		//

		private static readonly Type s_ThisType = typeof(MarketPlaceAppsCategoryPageViewModel);

		/// <summary>
		/// Changed only by initialize, the timer tick and stopAddOnsLoadingTimer.
		/// </summary>
		public static readonly DependencyProperty ShouldShowLoadingIndicationProperty =
			DependencyProperty.Register("ShouldShowLoadingIndication", typeof(bool), s_ThisType);

		public static readonly DependencyProperty AddOnsViewModelsProperty =
			DependencyProperty.Register("AddOnsViewModels", typeof(ObservableCollection<AddOnViewModel>), s_ThisType);

		/// <summary>
		/// Holds the element at index 2 of AddOnsViewModels; it is set only when a built collection
		/// has three or more items, so a shorter list leaves any earlier value in place.
		/// </summary>
		public static readonly DependencyProperty ThirdAddonViewModelProperty =
			DependencyProperty.Register("ThirdAddonViewModel", typeof(AddOnViewModel), s_ThisType);

		//
		// Public Properties
		//

		public bool IsAlreadyQueried { get { return m_IsAlreadyQueried; } }

		public bool IsContentViewedAsApps { get; set; }

		public string ContentStyleKey { get; set; }


		//
		// Properties
		//

		public bool ShouldShowLoadingIndication
		{
			get { return ((bool)(this.GetValue(ShouldShowLoadingIndicationProperty))); }
			set { this.SetValue(ShouldShowLoadingIndicationProperty, value); }
		}

		public ObservableCollection<AddOnViewModel> AddOnsViewModels
		{
			get { return ((ObservableCollection<AddOnViewModel>)(this.GetValue(AddOnsViewModelsProperty))); }
			set { this.SetValue(AddOnsViewModelsProperty, value); }
		}

		public AddOnViewModel ThirdAddonViewModel
		{
			get { return ((AddOnViewModel)(this.GetValue(ThirdAddonViewModelProperty))); }
			set { this.SetValue(ThirdAddonViewModelProperty, value); }
		}

		public MarketPlaceAppsCategoryPageViewModel(string i_CategoryID, WindowMarketplaceViewModel i_WindowViewModel)
			: base(i_CategoryID, i_WindowViewModel)
		{
			initialize();
		}

		public MarketPlaceAppsCategoryPageViewModel(ODKAdapters.MarketplaceCategory i_Category, WindowMarketplaceViewModel i_WindowViewModel)
			: base(i_Category, i_WindowViewModel)
		{
			initialize();
		}

		private void initialize()
		{
			if (!UIHelper.IsInDesignTime)
			{
				ContentStyleKey = "StyleMarketplaceControlTilesView";
				m_LoadingTimer = new DispatcherTimer();
				m_LoadingTimer.Interval = TimeSpan.FromMilliseconds(500);
				m_LoadingTimer.Tick += m_LoadingTimer_Tick;
				// Starts visible because no collection exists at construction; the timer is
				// created here but is not started until a query result or an image download
				// begins.
				ShouldShowLoadingIndication = (IsContentReady == false);
			}
		}

		void m_LoadingTimer_Tick(object sender, EventArgs e)
		{
			// Example: if the timer started at T, ticks at T+0.5 s through T+9.5 s refresh the
			// flag, and the first tick at or past T+10 s stops the timer and hides the indication
			// whether or not content is ready.
			if ((LoginSession.Instance.TimingManager.CurrentTime - m_LoadingStartTimeStamp).TotalSeconds < 10)
			{
				// Just to make sure that if we did restart the timer, we'll still keep on showing the loading indication until we decode the last receawed packages.
				ShouldShowLoadingIndication = (IsContentReady == false);
			}
			else
			{
				stopAddOnsLoadingTimer();
			}
		}

		private void startAddOnsLoadingTimer()
		{
			m_LoadingStartTimeStamp = LoginSession.Instance.TimingManager.CurrentTime;
			// Calling Stop before Start restarts the interval, so the next tick is a full 500 ms
			// after the new start stamp.
			m_LoadingTimer.Stop();
			m_LoadingTimer.Start();
		}

		private void stopAddOnsLoadingTimer()
		{
			m_LoadingTimer.Stop();
			ShouldShowLoadingIndication = false;
		}

		//
		// Events
		//

		public event EventHandler AddOnsViewModelsInitialized;

		//
		// Methods
		//

		/// <summary>
		/// Download all images that are left to be downloaded.
		/// </summary>
		public void DownloadMissingImages()
		{
			if (AddOnsViewModels != null)
			{
				startAddOnsLoadingTimer();

				foreach (AddOnViewModel addOnViewModel in AddOnsViewModels)
				{
					// If we didn't decode the images, we need to download them
					if (!addOnViewModel.IsContentReady)
					{
						// The flags are combined with bitwise OR, so one call requests the item's
						// main image together with its icon.
						addOnViewModel.MarketplaceAddOnObject.Package.StartDownloadImages(addOnViewModel.GetMainImageToDownload() | ODKAdapters.eImagesToDownload.Icon);
					}
				}
			}
		}

		public ODKAdapters.MarketplacePackageQueryResult PackageQueryResult
		{
			get { return m_PackageQueryResult; }
			set
			{
				if (m_PackageQueryResult != value)
				{
					// Detach from the previous result first so that it no longer calls back into
					// this page.
					if (m_PackageQueryResult != null) m_PackageQueryResult.PropertyChanged -= m_PackageQueryResult_PropertyChanged;

					m_PackageQueryResult = value;

					if (m_PackageQueryResult != null)
					{
						m_PackageQueryResult.PropertyChanged += m_PackageQueryResult_PropertyChanged;
						m_IsAlreadyQueried = true;
						startAddOnsLoadingTimer();
					}
				}
			}
		}

		/// <summary>
		/// Runs for every property change of the current result. Because it ends by setting
		/// PackageQueryResult to null, which unsubscribes, only the first notification is handled,
		/// whatever its property name.
		/// </summary>
		private void m_PackageQueryResult_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Packages")
			{
				// Each package is wrapped with a fresh, empty view info before it becomes an
				// add-on view model.
				initializeAddOns(PackageQueryResult.Packages.Select(package => new ODKAdapters.MarketplaceVisibilePackage { Package = package, ViewInfo = new ODKAdapters.MarketplaceViewInfo() }).ToArray());
				// For the first time we might skip this call, but we want to ensure correct state handling :) 
				windowViewModel.SyncTopIndicationBar(true);
			}
			else if (e.PropertyName == "State")
			{
				// Other states are ignored, but the result is still released below.
				if (PackageQueryResult.State == ODKAdapters.eMarketplaceResultState.Error)
				{
					// Show Bad Connection Indication
					windowViewModel.MarketPlaceTopInformationBarViewState = eMarketPlaceTopInformationBarViewState.InternetConnectionErrorView;

					// Even if we didn't really get a response, we should still show the tip. 
					m_IsAlreadyQueried = true;

					stopAddOnsLoadingTimer();
				}
			}

			// In any case, we are done with the result, so release the object.
			PackageQueryResult = null;
		}

		private void initializeAddOns(ODKAdapters.MarketplaceVisibilePackage[] i_MarketplacePackages)
		{
			// A new collection replaces the old one instead of being cleared, so bindings see a
			// new value and IsContentReady latches true.
			AddOnsViewModels = new ObservableCollection<AddOnViewModel>();

			foreach (ODKAdapters.MarketplaceVisibilePackage package in i_MarketplacePackages)
			{
				// The last argument is false, because the field it negates is always true.
				AddOnsViewModels.Add(new AddOnViewModel(package, IsContentViewedAsApps, !v_DownloadOnlyWidgetIcons) { IsViewedAsApp = this.IsContentViewedAsApps });
			}

			if (AddOnsViewModels.Count >= 3)
			{
				ThirdAddonViewModel = AddOnsViewModels[2];
			}

			if (AddOnsViewModelsInitialized != null)
			{
				AddOnsViewModelsInitialized(this, EventArgs.Empty);
			}
		}

		//
		// Private Properties
		//

		private DispatcherTimer m_LoadingTimer;
		private TimingToken m_LoadingStartTimeStamp;
		/// <summary>
		/// Set when a result is assigned or when the query reports an error, and never cleared
		/// here, so IsAlreadyQueried stays true afterward.
		/// </summary>
		bool m_IsAlreadyQueried = false;
		bool m_IsContentReady = false;
		ODKAdapters.MarketplacePackageQueryResult m_PackageQueryResult;
		private readonly bool v_DownloadOnlyWidgetIcons = true;
	}
}
