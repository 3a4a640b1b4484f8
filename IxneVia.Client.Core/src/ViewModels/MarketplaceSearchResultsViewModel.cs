/*
 * Reuses the apps category page to show search results, adding a bindable SearchText dependency
 * property and switching the page to a search-results content style.
 */
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Objects = System.Collections.ObjectModel;

namespace IxneVia.Client.Core.ViewModels
{
    public class MarketplaceSearchResultsViewModel : MarketPlaceAppsCategoryPageViewModel
	{

		//
		// Dependency Properties
		//

		private static readonly Type s_ThisType = typeof(MarketplaceSearchResultsViewModel);

		public static readonly DependencyProperty SearchTextProperty =
			DependencyProperty.Register("SearchText", typeof(string), s_ThisType);

		//
		// Public Properties
		//

		public string SearchText
		{
			get { return ((string)(this.GetValue(SearchTextProperty))); }
			set { this.SetValue(SearchTextProperty, value); }
		}

		/// <summary>
		/// Passes the fixed search category ID from the base class instead of taking one from the
		/// caller.
		/// </summary>
		public MarketplaceSearchResultsViewModel(WindowMarketplaceViewModel i_WindowViewModel) : 
			base(MarketPlaceBaseCategoryPageViewModel.s_CatgoryId_Apps_Search, i_WindowViewModel)
		{
			// Runs after the base constructor, so it replaces the tiles style key set there;
			// unlike that assignment, it also applies at design time.
			ContentStyleKey = "StyleMarketplaceControlSearchResultsView";
		}
	}
}
