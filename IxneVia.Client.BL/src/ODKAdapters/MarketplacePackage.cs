/*
 * Wraps one marketplace add-in's catalogue metadata as a bindable view model that tracks its
 * install state, download progress and downloaded images. The constructor works out the starting
 * InstallState from extension data or from the package manager. Install and Uninstall switch it to
 * a processing state and hand the package to MarketplaceService. StartDownloadImages asks the
 * package download helper for each requested image file, and the completion callback sets the
 * matching property on the GUI thread. The icon setters and the failure path both call
 * testAndFireBothImagesReady, which raises BothImagesReady at most once unless a caller passes
 * ignoreAlreadyFired.
 */
using DataManager = IxneVia.Client.BL.ODKv2.Managers.DataManager;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.API;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.ODKv2.Managers;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class MarketplacePackage : MarketplaceBaseNotifiable
    {
        public DataManager.InstallPackageData InstallData { get; set; }

        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        /// <summary>
        /// Counts the icon callbacks of either kind handled by setDownloadedImage. With two of
        /// them, testAndFireBothImagesReady fires even when one icon property is still null.
        /// </summary>
        private int m_IconReceivedCounter = 0;
        private readonly MarketplaceAddInData m_Data;

        public MarketplacePackage(MarketplaceService i_Service, MarketplaceAddInData i_Metadata, ExtraPackageInfo i_ExtraPackageInfo)
            : base(i_Service)
        {
            m_Data = i_Metadata;
            m_ExtraPackageInfo = i_ExtraPackageInfo;
            // When extension data is present, it decides the state by itself and the package
            // manager is never asked.
            ExtensionData extension = LoginSession.Instance.ExtensionDataManager.GetExtension(m_Data.PackageId);
            if (extension != null)
            {
                InstallState = extension.InstallState;
                return;
            }

            // Without extension data, an installed package wins. Otherwise, a name listed by
            // GetMyPackages gives Uninstalled, and any other name gives NotInstalled.
            bool isPackageInstalled = LoginSession.Instance.PackageManager.IsInstalled(m_Data);
            bool isProcessingInstall = LoginSession.Instance.PackageManager.GetMyPackages().Contains<string>(m_Data.Name);
            if (isPackageInstalled)
            {
                InstallState = eInstallState.eInstallState_Installed;
            }
            else
            {
                if (isProcessingInstall)
                {
                    InstallState = eInstallState.eInstallState_Uninstalled;
                }
                else
                {
                    InstallState = eInstallState.eInstallState_NotInstalled;
                }
            }
        }

        public MarketplaceAddInData Data
        {
            get
            {
                return m_Data;
            }
        }
        /// <summary>
        /// Takes the last entry of Versions. With no entries the index is -1 and the access throws.
        /// </summary>
        public MarketplaceVersionData LatestVersion
        {
            get
            {
                return Data.Versions[Data.Versions.Length - 1];
            }
        }

        /// <summary>
        /// Walks Versions from the end and returns the first entry whose bounds contain the running
        /// version. For example, with current 5.2 and versions [min 4.0, min 6.0], index 1 fails
        /// because 5.2 &lt; 6.0, and index 0 is returned. Returns null when no entry fits.
        /// </summary>
        public MarketplaceVersionData BestMatchedVersion
        {
            get
            {
                // LoginSession.CurrentVersion has to parse as a System.Version string, or this
                // constructor throws.
                Version currentVersion = new Version(LoginSession.CurrentVersion);
                for (int i = Data.Versions.Length - 1; i >= 0; --i)
                {
                    MarketplaceVersionData version = Data.Versions[i];
                    bool isSupported = true;
                    // A null bound leaves that side open. The maximum is only checked when the
                    // minimum has passed.
                    if (version.MinimalOWVersion != null)
                    {
                        isSupported &= currentVersion >= version.MinimalOWVersion;
                    }

                    if (isSupported && version.MaximalOWVersion != null)
                    {
                        isSupported &= currentVersion <= version.MaximalOWVersion;
                    }

                    if (isSupported)
                    {
                        return version;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Starts one asynchronous download for each catalogue file whose type is selected in the
        /// flags. Results arrive later through setDownloadedImage or the error callback, not
        /// through a return value.
        /// </summary>
        public void StartDownloadImages(eImagesToDownload i_ImagesToDownload)
        {
            PackageInfo packageInfo = LoginSession.Instance.PackageUpdateDataManager.GetPackageInfo(this.Data.PackageId, false, true);
            if (packageInfo == null)
            {
                // Built-in packages can lack catalogue info, so a missing entry for them returns
                // quietly instead of logging an error.
                if (m_ExtraPackageInfo != null && m_ExtraPackageInfo.IsBuiltIn)
                {
                    return;
                }

                s_Logger.LogError("Could not get package info for marketplace package '{0}'", Data.Title);
                return;
            }

            foreach (var kvp in packageInfo.Files)
            {
                var pkgFileInfo = kvp.Value;
                if (IsMatchingDownloadContent(i_ImagesToDownload, kvp.Key))
                {
                    // Each failed file logs and raises ImagesDownloadError on its own, so several
                    // failures raise the event several times.
                    LoginSession.Instance.PackageUpdateDataManager.PackageDownloadHelper.DownloadPackageFileAsync(pkgFileInfo,
                        setDownloadedImage,
                    (pkgFI, ex) =>
                    {
                        s_Logger.HandleCatch(ex, $"Error downloading marketplace image for package {pkgFI.ContainingPackage.Title}. url: {pkgFI.DownloadUrl}");
                        ImagesDownloadError?.Invoke(this, new EventArgs());
                    }, null);
                }
            }
        }

        /// <summary>
        /// Each line pairs one file type with its flag, because &amp;&amp; binds tighter than ||.
        /// For example, flags IconRegular|SmallImage with fileType LargeImage gives false, and with
        /// SmallImage gives true.
        /// </summary>
        private static bool IsMatchingDownloadContent(eImagesToDownload imagesToDownload, ePackageFileType fileType)
        {
            return fileType == ePackageFileType.RegularIcon && (imagesToDownload & eImagesToDownload.IconRegular) != 0
                || fileType == ePackageFileType.MouseOverIcon && (imagesToDownload & eImagesToDownload.IconMouseOver) != 0
                || fileType == ePackageFileType.SmallImage && (imagesToDownload & eImagesToDownload.SmallImage) != 0
                || fileType == ePackageFileType.LargeImage && (imagesToDownload & eImagesToDownload.LargeImage) != 0
                || fileType == ePackageFileType.AppImage && (imagesToDownload & eImagesToDownload.AppImage) != 0;
        }

        private void setDownloadedImage(PackageFileInfo pkgFileInfo, FileInfo fileinfo)
        {
            // The property updates run through RunOnGUI, so change notifications and loaded icons
            // reach listeners on the GUI thread.
            RunOnGUI.RunGUIAsync(() =>
            {
                try
                {
                    switch (pkgFileInfo.PackageFileType)
                    {
                        case ePackageFileType.LargeImage:
                            {
                                LargeImageFilename = fileinfo.FullName;
                                break;
                            }
                        case ePackageFileType.SmallImage:
                            {
                                SmallImageFilename = fileinfo.FullName;
                                break;
                            }
                        case ePackageFileType.AppImage:
                            {
                                AppImageFilename = fileinfo.FullName;
                                break;
                            }
                        case ePackageFileType.RegularIcon:
                            {
                                // The count goes up before LoadImage, so a file that fails to load
                                // still moves the count toward two.
                                m_IconReceivedCounter++;
                                RegularIcon = ImageHelper.LoadImage(fileinfo.FullName);
                                break;
                            }
                        case ePackageFileType.MouseOverIcon:
                            {
                                m_IconReceivedCounter++;
                                MouseOverIcon = ImageHelper.LoadImage(fileinfo.FullName);
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx($"Couldn't set downloaded image {fileinfo.FullName} for package {pkgFileInfo.ContainingPackage.PackageID} with url {pkgFileInfo.DownloadUrl}.", ex);
                    // After a failed load, the icon setter never runs, so readiness is rechecked
                    // here. With the counter already raised, this can fire BothImagesReady.
                    testAndFireBothImagesReady();
                }
            }, DispatcherPriority.Normal, false);
        }

        /// <summary>
        /// The state changes to ProcessingInstall before the service call, so listeners see it even
        /// when the call returns false. The call's result is passed back unchanged.
        /// </summary>
        public bool Install()
        {
            InstallState = eInstallState.eInstallState_ProcessingInstall;
            return Service.installPackage_OMT(this);
        }

        /// <summary>
        /// The state changes to ProcessingUninstall before the service is asked to remove the
        /// package.
        /// </summary>
        public void Uninstall()
        {
            InstallState = eInstallState.eInstallState_ProcessingUninstall;
            Service.uninstallPackage_OMT(this, false);
        }

        /// <summary>
        /// These two methods only set InstallState and make no service call.
        /// </summary>
        public void MarkAsRemoved()
        {
            InstallState = eInstallState.eInstallState_Uninstalled;
        }

        public void MarkAsRemoving()
        {
            InstallState = eInstallState.eInstallState_ProcessingUninstall;
        }

        public event EventHandler ImagesDownloadError;
        public event EventHandler BothImagesReady;
        /// <summary>
        /// Set once BothImagesReady has been raised, and never cleared in this class.
        /// </summary>
        bool m_WasEventFired = false;

        /// <summary>
        /// The event fires when the catalogue marks the package Special, when both icon properties
        /// are set, or when two icon callbacks have arrived. For example, a regular icon that loads
        /// (count 1, mouse-over null) does not fire, but a mouse-over file that then fails to load
        /// (count 2) does.
        /// </summary>
        public void testAndFireBothImagesReady(bool ignoreAlreadyFired = false)
        {
            PackageInfo pkgFileInfo = LoginSession.Instance.PackageUpdateDataManager.GetPackageInfo(this.PackageId, false, true);

            // With no subscribers nothing fires and the flag stays false, so a handler added later
            // can still receive the event.
            if (BothImagesReady == null || (m_WasEventFired && !ignoreAlreadyFired))
            {
                return;
            }

            // Special packages do not contains icons in marketplace, so dont wait for it
            if ((pkgFileInfo != null && pkgFileInfo.Type == Ixnevia.Extensions.ExtensionType.Special)
                // If we got both of them, yes we have reason to announce
                // And worst case just accept and act
                || (RegularIcon != null && m_MouseOverIcon != null)
                || m_IconReceivedCounter >= 2)
            {
                // The flag is set before invoking, so a handler that calls back into this method
                // does not fire the event a second time.
                m_WasEventFired = true;
                BothImagesReady?.Invoke(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// These text properties return an empty string in place of null metadata.
        /// </summary>
        public string Title
        {
            get { return m_Data.Title ?? string.Empty; }
        }

        public string ShortTitle
        {
            get { return m_Data.ShortTitle ?? string.Empty; }
        }


        public string Name
        {
            get { return m_Data.Name ?? string.Empty; }
        }

        public string PackageId
        {
            get { return m_Data.PackageId ?? string.Empty; }
        }

        /// <summary>
        /// The title of the package's first category in the catalogue (its id while the store's
        /// categories are not loaded); null when the catalogue names none.
        /// </summary>
        public string Category
        {
            get
            {
                string[] categories = LoginSession.Instance.PackageUpdateDataManager.GetPackageInfo(PackageId, false, true)?.Categories;
                return categories == null || categories.Length == 0 ? null : Service.getCategoryName(categories[0]);
            }
        }

        /// <summary>The page that tells more of the package, from the catalogue; null when it has none.</summary>
        public string MoreInfoURL
        {
            get { return LoginSession.Instance.PackageUpdateDataManager.GetPackageInfo(PackageId, false, true)?.MoreInfo; }
        }

        private ImageSource m_RegularIcon;
        /// <summary>
        /// The setter is internal and acts only on a new reference. A change notifies listeners and
        /// rechecks readiness, which is how a successful icon load reaches
        /// testAndFireBothImagesReady.
        /// </summary>
        public ImageSource RegularIcon
        {
            get { return m_RegularIcon; }
            internal set
            {
                if (m_RegularIcon != value)
                {
                    m_RegularIcon = value;
                    onPropertyChanged("RegularIcon");
                    testAndFireBothImagesReady();
                }
            }
        }

        private ImageSource m_MouseOverIcon;
        /// <summary>
        /// Behaves like RegularIcon: on change it notifies and rechecks readiness.
        /// </summary>
        public ImageSource MouseOverIcon
        {
            get { return m_MouseOverIcon; }
            internal set
            {
                if (m_MouseOverIcon != value)
                {
                    m_MouseOverIcon = value;
                    onPropertyChanged("MouseOverIcon");
                    testAndFireBothImagesReady();
                }
            }
        }
        private string m_SmallImageFilename;
        /// <summary>
        /// The image file name properties notify on change only and take no part in the readiness
        /// check.
        /// </summary>
        public string SmallImageFilename
        {
            get { return m_SmallImageFilename; }
            internal set
            {
                if (m_SmallImageFilename != value)
                {
                    m_SmallImageFilename = value;
                    onPropertyChanged("SmallImageFilename");
                }
            }
        }

        private string m_LargeImageFilename;

        public string LargeImageFilename
        {
            get { return m_LargeImageFilename; }
            internal set
            {
                if (m_LargeImageFilename != value)
                {
                    m_LargeImageFilename = value;
                    onPropertyChanged("LargeImageFilename");
                }
            }
        }


        private string m_AppImageFilename;
        public string AppImageFilename
        {
            get { return m_AppImageFilename; }
            internal set
            {
                if (m_AppImageFilename != value)
                {
                    m_AppImageFilename = value;
                    onPropertyChanged("AppImageFilename");
                }
            }
        }

        private eDownloadContentState m_DownloadContentState;
        /// <summary>
        /// Each real change is logged and notified.
        /// </summary>
        public eDownloadContentState DownloadContentState
        {
            get { return m_DownloadContentState; }
            set
            {
                if (m_DownloadContentState != value)
                {
                    m_DownloadContentState = value;
                    MarketplaceService.LogInfo("{0}'s DownloadContentState changed to {1}", Name, value);
                    onPropertyChanged("DownloadContentState");

                    if (m_DownloadContentState == eDownloadContentState.Done)
                    {
                        // DoneDownloading is set to true here and is not cleared when the state
                        // later moves off Done.
                        DoneDownloading = true;
                    }
                }
            }
        }


        private bool m_DoneDownloading;
        public bool DoneDownloading
        {
            get { return m_DoneDownloading; }
            set
            {
                if (m_DoneDownloading != value)
                {
                    m_DoneDownloading = value;
                    onPropertyChanged("DoneDownloading");
                }
            }
        }

        /// <summary>
        /// Holds the last value that was logged, so progress logging is throttled while change
        /// notifications are not.
        /// </summary>
        private int m_LastDownloadPercentage;
        private int m_DownloadPercentage;
        public int DownloadPercentage
        {
            get { return m_DownloadPercentage; }
            set
            {
                if (m_DownloadPercentage != value)
                {
                    m_DownloadPercentage = value;
                    // A value is logged once it is at least 20 above the last logged value, or
                    // when it is 100. For example, with a last logged value of 0: 15 is skipped,
                    // 21 is logged, 40 is skipped, and 41 is logged. If the value drops, nothing
                    // more is logged until it climbs past the old mark or hits 100.
                    if (m_DownloadPercentage >= m_LastDownloadPercentage + 20 || m_DownloadPercentage == 100)
                    {
                        m_LastDownloadPercentage = m_DownloadPercentage;
                        MarketplaceService.LogInfo("{0}'s DownloadPercentage changed to {1}", Name, value);
                    }

                    // Listeners are notified on every change, whether or not it was logged.
                    onPropertyChanged("DownloadPercentage");
                }
            }
        }


        private eInstallState m_InstallState;
        /// <summary>
        /// Each real change is logged and notified, including the one the constructor makes.
        /// </summary>
        public eInstallState InstallState
        {
            get { return m_InstallState; }
            set
            {
                if (m_InstallState != value)
                {
                    m_InstallState = value;
                    MarketplaceService.LogInfo("{0}'s InstallState changed to {1}", Name, value);
                    onPropertyChanged("InstallState");
                }
            }
        }

        private ExtraPackageInfo m_ExtraPackageInfo;
        /// <summary>
        /// Null when the creator passed none. Its IsBuiltIn flag quiets the missing-catalogue error
        /// in StartDownloadImages.
        /// </summary>
        public ExtraPackageInfo ExtraInfo
        {
            get { return m_ExtraPackageInfo; }
        }

        /// <summary>
        /// Plain storage with no change notification or logging, unlike DownloadPercentage and
        /// DownloadContentState.
        /// </summary>
        public int ForSmoothingDownloadPercentage
        {
            get; set;
        }

        public eDownloadContentState ForSmoothingDownloadContentState
        {
            get; set;
        }
    }

    /// <summary>
    /// Extra facts about a package that are supplied by whoever creates a MarketplacePackage rather
    /// than read from the catalogue.
    /// </summary>
    public class ExtraPackageInfo
    {
        public bool IsBuiltIn { get; set; }
    }

}
