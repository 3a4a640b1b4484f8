/*
 * Looks up one package by id and reports, through a callback, when an AddOnViewModel for it can be
 * shown in the dock. The constructor runs the query and handles the result at once if it is
 * already Ready, or waits for its PropertyChanged. Empty results go only to the empty-results
 * callback. Otherwise the first package is wrapped, with only its widget icons downloaded. It is
 * reported at once if it is built in, or if it is not a game and both icons exist. In every other
 * case the report waits for an image event. The callback's third argument is true on error.
 */
using System;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.MarketPlaceLegacy;
using Ixnevia.Extensions;

namespace IxneVia.Client.Core.ViewModels
{
    public class MarketPlaceAddOnCreationProcessForDockInstallation
    {
        private MarketplaceAddOnReadyCallback m_AddOnReadyCallback;
        private EventHandler m_EmptyResultsCallback;
        private AddOnViewModel m_AddOnVM;
        private object m_State;

        public MarketPlaceAddOnCreationProcessForDockInstallation(string i_PackageID, MarketplaceAddOnReadyCallback i_AddOnReadyCallback, object i_State, EventHandler i_EmptyResultsCallback)
        {
            m_AddOnReadyCallback = i_AddOnReadyCallback;
            m_EmptyResultsCallback = i_EmptyResultsCallback;
            m_State = i_State;
            // The query may come back already complete, so its state is checked before
            // subscribing.
            MarketplacePackageQueryResult res = LoginSession.Instance.MarketplaceService.QueryPackageId(i_PackageID);
            if (res.State == eMarketplaceResultState.Ready)
            {
                queryResultIsDone(res.Packages);
            }
            else
            {
                res.PropertyChanged += queryResult_PropertyChanged;
            }
        }

        private void queryResultIsDone(MarketplacePackage[] i_Packages)
        {
            // The ready callback is not called for a null or empty result.
            if (i_Packages == null || i_Packages.Length == 0)
            {
                if (m_EmptyResultsCallback != null)
                {
                    m_EmptyResultsCallback(this, new EventArgs());
                }

                return;
            }

            // Only the first package is used. The flags mean not shown as an app and download
            // widget icons only.
            m_AddOnVM = new AddOnViewModel(new MarketplaceVisibilePackage { Package = i_Packages[0], ViewInfo = new MarketplaceViewInfo() }, false, true);
            MarketplacePackage package = m_AddOnVM.MarketplaceAddOnObject.Package;
            if (package.ExtraInfo.IsBuiltIn)
            {
                //Built-In App is always ready to use since it's always on the machine.
                m_AddOnReadyCallback(m_AddOnVM, m_State, false);
            }
            else
            {
                PackageInfo packageInfo = LoginSession.Instance.PackageUpdateDataManager.GetPackageInfo(i_Packages[0].PackageId);

                // Games always wait for their images, even when both icons are present. Other
                // packages wait only when an icon is missing.
                if ((packageInfo != null && packageInfo.Type == ExtensionType.Game) ||
                    (package.RegularIcon == null || package.MouseOverIcon == null))
                {
                    package.BothImagesReady += Package_BothImagesReady;
                    package.ImagesDownloadError += PackageOnImagesDownloadError;
                    package.testAndFireBothImagesReady();
                }
                else
                {
                    m_AddOnReadyCallback(m_AddOnVM, m_State, false);
                }
            }
        }

        private void PackageOnImagesDownloadError(object i_Sender, EventArgs i_EventArgs)
        {
            // Both handlers are detached, so whichever of the two events comes later cannot call
            // back again.
            m_AddOnVM.MarketplaceAddOnObject.Package.ImagesDownloadError -= PackageOnImagesDownloadError;
            m_AddOnVM.MarketplaceAddOnObject.Package.BothImagesReady -= Package_BothImagesReady;
            m_AddOnReadyCallback(m_AddOnVM, m_State, true);
        }

        void Package_BothImagesReady(object sender, EventArgs e)
        {
            m_AddOnVM.MarketplaceAddOnObject.Package.ImagesDownloadError -= PackageOnImagesDownloadError;
            m_AddOnVM.MarketplaceAddOnObject.Package.BothImagesReady -= Package_BothImagesReady;
            m_AddOnReadyCallback(m_AddOnVM, m_State, false);
        }

        private void queryResult_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            MarketplacePackageQueryResult result = (MarketplacePackageQueryResult)sender;
            if (result.State == eMarketplaceResultState.Ready)
            {
                // Detached before processing, so later state changes do not run queryResultIsDone
                // a second time.
                result.PropertyChanged -= queryResult_PropertyChanged;
                queryResultIsDone(result.Packages);
            }
            else if (result.State == eMarketplaceResultState.Error && m_AddOnReadyCallback != null)
            {
                // m_AddOnVM is assigned only in queryResultIsDone, so on a query error the
                // callback receives null with the error flag true. The handler stays attached.
                m_AddOnReadyCallback(m_AddOnVM, m_State, true);
            }
        }
    }
}
