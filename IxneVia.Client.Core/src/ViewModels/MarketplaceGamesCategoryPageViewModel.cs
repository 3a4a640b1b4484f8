/*
 * Holds a games marketplace category page: both constructors only pass the category and the owning
 * window view model to the base class, and IsContentReady is a plain auto-property that starts
 * false and is not set anywhere in this class.
 */
using IxneVia.Client.BL;
using ODKAdapters = IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.ViewModels
{
	public class MarketplaceGamesCategoryPageViewModel : MarketPlaceBaseCategoryPageViewModel, IMarketPlacePageViewModel
	{
		//
		// Dependency Properties
		//

		private static readonly Type s_ThisType = typeof(MarketplaceGamesCategoryPageViewModel);

		//
		// Properties
		//

		public bool IsContentReady
		{
			get;
			set;
		}

		public MarketplaceGamesCategoryPageViewModel(string i_CategoryID, WindowMarketplaceViewModel i_WindowViewModel)
			: base(i_CategoryID, i_WindowViewModel)
		{
		}

		public MarketplaceGamesCategoryPageViewModel(ODKAdapters.MarketplaceCategory i_Category, WindowMarketplaceViewModel i_WindowViewModel)
			: base(i_Category, i_WindowViewModel)
		{
		}
	}
}
