/*
 * Wraps a marketplace package for display and starts downloading the images it needs as soon as it
 * is built. The constructor picks which images to request. It asks for only the two widget icons,
 * or for those icons plus one main image from GetMainImageToDownload. IsContentReady makes the
 * same three-way choice (app, large or small image) and checks the matching downloaded filename,
 * so the two must stay in step.
 */
using System;
using System.Windows;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ODKAdapters;

namespace IxneVia.Client.Core.ViewModels
{
    public class AddOnViewModel : DependencyObject
    {
        MarketplaceVisibilePackage m_MarketplaceAddOnObject;

        public AddOnViewModel(MarketplaceVisibilePackage i_MarketplaceAddOnObject, bool i_IsViewedAsApp, bool i_DownloadOnlyWidgetsIcon)
        {
            m_MarketplaceAddOnObject = i_MarketplaceAddOnObject;
            // Must be set before the image mask is built below, because GetMainImageToDownload
            // reads IsViewedAsApp.
            IsViewedAsApp = i_IsViewedAsApp;

            // When only widget icons are wanted, GetMainImageToDownload is never called, so
            // ViewInfo is not read. Otherwise the mask is, for example, SmallImage |
            // WidgetsMouseOver | WidgetsRegular.
            eImagesToDownload imageToDownload = i_DownloadOnlyWidgetsIcon ? eImagesToDownload.WidgetsMouseOver | eImagesToDownload.WidgetsRegular :
                                                GetMainImageToDownload() | eImagesToDownload.WidgetsMouseOver | eImagesToDownload.WidgetsRegular;
            m_MarketplaceAddOnObject.Package.StartDownloadImages(imageToDownload);
        }

        public MarketplaceVisibilePackage MarketplaceAddOnObject
        {
            get { return m_MarketplaceAddOnObject; }
        }

        public bool IsViewedAsApp { get;  set; }

        public bool IsContentReady
        {
            get
            {
                // Content counts as ready once the filename of the main image for the current view
                // mode is non-empty. Widget icon state is not checked.
                bool isContentReady = false;
                if (IsViewedAsApp)
                {
                    isContentReady = !string.IsNullOrEmpty(MarketplaceAddOnObject.Package.AppImageFilename);
                }
                else if (MarketplaceAddOnObject.ViewInfo.ShouldDisplayLargeImage)
                {
                    isContentReady = !string.IsNullOrEmpty(MarketplaceAddOnObject.Package.LargeImageFilename);
                }
                else
                {
                    isContentReady = !string.IsNullOrEmpty(MarketplaceAddOnObject.Package.SmallImageFilename);
                }

                return isContentReady;
            }
        }


        public eImagesToDownload GetMainImageToDownload()
        {
            // App view takes precedence over the large-image setting. Only when neither applies is
            // the small image used.
            if (IsViewedAsApp)
            {
                return eImagesToDownload.AppImage;
            }
            else if (MarketplaceAddOnObject.ViewInfo.ShouldDisplayLargeImage)
            {
                return eImagesToDownload.LargeImage;
            }

            return eImagesToDownload.SmallImage;
        }

        public bool LaunchAppAfterInstallation { get; set; }

        private static readonly Type s_ThisType = typeof(AddOnViewModel);

    }
}
