/*
 * Base view model for a marketplace category header. It is built either from a bare id or from a
 * MarketplaceCategory; the category constructor chains to the id constructor first.
 * initializePropertiesByID gives each of the six known ids its own style key and localized name
 * and clears the subtitle flag. Any other id, including the search id, keeps the defaults: a
 * subtitle with no name or style key. A category-based instance also downloads the category's
 * background image. Once the image's filename arrives, it reads the image height and asks the
 * window view model to shift the next category's margin by the difference from the default height.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.Locales;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.Core.ViewModels
{
    public abstract class MarketPlaceBaseCategoryPageViewModel : DependencyObject
    {
        /// <summary>
        /// Declared before the DependencyProperty fields because static initializers run in textual
        /// order. Placed after them, the owner type passed to Register would still be null.
        /// </summary>
        private static readonly Type s_ThisType = typeof(MarketPlaceBaseCategoryPageViewModel);
        public static readonly string s_CatgoryID_Apps_New = "Apps_New";
        public static readonly string s_CatgoryID_Apps_Featured = "Apps_Featured";
        public static readonly string s_CatgoryID_Apps_MyApps = "Apps_MyApps";
        public static readonly string s_CatgoryId_Apps_Search = "Search";
        public static readonly string s_CatgoryID_Games_MyGames = "Games_MyGames";
        public static readonly string s_CatgoryID_Games_FriendsGames = "Games_FriendsGames";
        public static readonly string s_CatgoryID_Games_Featured = "Games_Featured";
        /// <summary>
        /// Baseline header height that the margin calculation in
        /// MarketplaceCategoryObj_PropertyChanged measures the real image against.
        /// </summary>
        public static readonly double s_CategoryBackroundImageDefaultHeight = 28;

        #region Dependency Properties

        /// <summary>
        /// Registered without metadata, so the value starts as an all-zero Thickness until
        /// something sets it.
        /// </summary>
        public static readonly DependencyProperty CategoryViewMarginProperty =
            DependencyProperty.Register("CategoryViewMargin", typeof(Thickness), s_ThisType);

        /// <summary>
        /// Also registered without metadata, so it reads 0.0 until the background image height is
        /// known.
        /// </summary>
        public static readonly DependencyProperty BackgroundImageHeightProperty =
            DependencyProperty.Register("BackgroundImageHeight",
            typeof(double), s_ThisType);

        #endregion

        #region Constructors
        
        public MarketPlaceBaseCategoryPageViewModel(string i_ID, WindowMarketplaceViewModel i_WindowViewModel)
        {
            windowViewModel = i_WindowViewModel;
            // Set before initializePropertiesByID, which clears the flag for the known ids.
            IsViewedAsSubtitle = true;
            IsViewedAsFirstSubtitle = false;
            ID = i_ID;
            initializePropertiesByID();
        }

        public MarketPlaceBaseCategoryPageViewModel(MarketplaceCategory i_Category, WindowMarketplaceViewModel i_WindowViewModel) : this(i_Category.CategoryData.Id, i_WindowViewModel)
        {
            windowViewModel = i_WindowViewModel;
            MarketplaceCategoryObj = i_Category;
            // Subscribed before StartDownloadImages, so a filename change raised while the
            // download starts is not missed.
            MarketplaceCategoryObj.PropertyChanged += MarketplaceCategoryObj_PropertyChanged;
            MarketplaceCategoryObj.StartDownloadImages();
        }

        #endregion

        #region Public properties

        public string ID { get; private set; }
        protected WindowMarketplaceViewModel windowViewModel { get; set; }
        public MarketplaceCategory MarketplaceCategoryObj { get; private set; }
        public bool IsViewedAsSubtitle { get; set; }
        public bool IsViewedAsFirstSubtitle { get; set; }
        public string CategoryName { get; set; }
        public string HeaderBackgroundStyleKey { get; set; }

        public Thickness CategoryViewMargin
        {
            get { return (Thickness)GetValue(CategoryViewMarginProperty); }
            set { SetValue(CategoryViewMarginProperty, value); }
        }

        public double BackgroundImageHeight
        {
            get { return (double)GetValue(BackgroundImageHeightProperty); }
            set { SetValue(BackgroundImageHeightProperty, value); }
        }

        #endregion

        #region Events

        private void MarketplaceCategoryObj_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the image filename matters here, and the handler detaches on its first call, so
            // later filename changes are ignored.
            if (e.PropertyName == "ImageFilename")
            {
                //The category backgroung image has changed. 
                MarketplaceCategoryObj.PropertyChanged -= MarketplaceCategoryObj_PropertyChanged; //remove the event
                // The Uri constructor needs an absolute path or URI here, since a relative string
                // makes it throw.
                BitmapImage bitmapImage = new BitmapImage(new Uri(MarketplaceCategoryObj.ImageFilename));
                BackgroundImageHeight = bitmapImage.Height;
                //calculate how many pixels the background image pops up, and modify the next view margins to fit.
                double upLift = s_CategoryBackroundImageDefaultHeight - BackgroundImageHeight + 2;
                Thickness margin = new Thickness(0/*left*/, upLift /*up*/, 0, 2 /*bottom*/);
                // This instance is passed along so the window view model can locate the category
                // that follows it.
                windowViewModel.UpdateMarginOnNextCategory(this, margin);
            }
        }

        #endregion

        #region Data Handling

        private void initializePropertiesByID()
        {
            // IDs are compared with ordinal, case-sensitive string equality, and the first match
            // wins.
            if (ID == s_CatgoryID_Apps_New)
            {
                HeaderBackgroundStyleKey = "StyleMarketplaceTabControl_ItemContainerBackground_Apps_New";
                IsViewedAsSubtitle = false;
                CategoryName = ResourcesMarketplace.CategoryName_Apps_NewStuff;
            }
            else if (ID == s_CatgoryID_Apps_Featured)
            {
                HeaderBackgroundStyleKey = "StyleMarketplaceTabControl_ItemContainerBackground_Apps_Featured";
                IsViewedAsSubtitle = false;
                CategoryName = ResourcesMarketplace.CategoryName_Apps_Featured;
            }
            else if (ID == s_CatgoryID_Apps_MyApps)
            {
                HeaderBackgroundStyleKey = "StyleMarketplaceTabControl_ItemContainerBackground_Apps_MyApps";
                IsViewedAsSubtitle = false;
                CategoryName = ResourcesMarketplace.CategoryName_Apps_MyApps;
            }
            else if (ID == s_CatgoryID_Games_FriendsGames)
            {
                HeaderBackgroundStyleKey = "StyleMarketplaceTabControl_ItemContainerBackground_Games_FriendsGames";
                IsViewedAsSubtitle = false;
                CategoryName = ResourcesMarketplace.CategoryName_Games_FriendsGames;
            }
            else if (ID == s_CatgoryID_Games_MyGames)
            {
                HeaderBackgroundStyleKey = "StyleMarketplaceTabControl_ItemContainerBackground_Games_MyGames";
                IsViewedAsSubtitle = false;
                CategoryName = ResourcesMarketplace.CategoryName_Games_MyGames;
            }
            else if (ID == s_CatgoryID_Games_Featured)
            {
                HeaderBackgroundStyleKey = "StyleMarketplaceTabControl_ItemContainerBackground_Games_Featured";
                IsViewedAsSubtitle = false;
                CategoryName = ResourcesMarketplace.CategoryName_Games_Featured;
            }
        }

        #endregion
    }
}
