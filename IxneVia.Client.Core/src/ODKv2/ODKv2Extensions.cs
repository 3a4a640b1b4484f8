/*
 * Exposes extension management to browser-hosted script: listing installed extensions, installing
 * packages, loading and packing unpacked folders, enabling, disabling, uninstalling, launching and
 * fetching service extensions. Each script-facing method takes a script callback and answers
 * through it, usually with an anonymous status object or a serialized extension snapshot.
 * Window-opening steps run on the browser view's dispatcher, where a folder picker collects a path
 * and hands it to a private overload that does the work. The instance subscribes to the login
 * session's extension manager when built and relays install and removal notifications back to
 * script as named events. Dispose must be called to drop those subscriptions.
 */
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using Ixnevia.Cef;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace IxneVia.Client.Core.ODKv2
{
    internal class ODKv2Extensions : ODKv2APILocalHelper, ODKv2API.IIxneviaExtensions_Internal, ODKv2API.IIxneviaExtensions
    {
        /// <summary>
        /// Shared by every instance; only the pack step writes to it, when zipping fails.
        /// </summary>
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        /// <summary>
        /// Built in the constructor and disposed in Dispose; the current property returns it.
        /// </summary>
        private ODKv2CurrentExtension m_CurrentExtension;
        private readonly string m_AppUID;

        /// <summary>
        /// Builds the child object for the current extension and subscribes to the singleton
        /// extension manager. The manager then holds a reference to this instance until Dispose
        /// removes the handlers.
        /// </summary>
        public ODKv2Extensions(IxneVia.BL.Interfaces.Web.IBrowserView i_BrowserView, string i_AppName, string i_AppUID, Extension i_Extension)
            : base(i_BrowserView, i_AppName)
        {
            m_AppUID = i_AppUID;
            m_CurrentExtension =
                new ODKv2CurrentExtension(i_BrowserView, i_AppName, i_AppUID, i_Extension);

            // Links the child to this instance under the name "current", which is also the name of
            // the property that returns it.
            m_CurrentExtension.SetParent(this, "current");

            LoginSession.Instance.ExtensionDataManager.ExtensionInstalled += Instance_ExtensionInstalled;
            LoginSession.Instance.ExtensionDataManager.ExtensionRemoved += Instance_ExtensionRemoved;
        }

        /// <summary>
        /// Reply sent to script after an enable state change, carrying status "success" and a
        /// snapshot of the extension.
        /// </summary>
        private class ExtensionChangeSuccessMessage : IExtensionDataContainer
        {
            public ExtensionChangeSuccessMessage(ExtensionDataInternal i_Ext) 
            {
                status = "success";
                extension = i_Ext;
            }

            public string status { get; private set; }

            public ExtensionDataInternal extension { get; private set; }

            /// <summary>
            /// Ignored by the JSON serializer, so the extension snapshot is sent once, under the
            /// extension property.
            /// </summary>
            [JsonIgnore]
            global::Ixnevia.Extensions.IInternalExtensionData IExtensionDataContainer.ExtensionData 
            {
                get { return extension; }
            }
        }

        protected override string Name
        {
            get
            {
                return "IxneviaExtensions";
            }
        }

        /// <summary>
        /// Unsubscribes first, so a notification arriving during teardown does not reach a disposed
        /// child, then disposes the child and the base.
        /// </summary>
        public override void Dispose()
        {
            LoginSession.Instance.ExtensionDataManager.ExtensionInstalled -= Instance_ExtensionInstalled;
            LoginSession.Instance.ExtensionDataManager.ExtensionRemoved -= Instance_ExtensionRemoved;

            m_CurrentExtension.Dispose();
            base.Dispose();
        }

        public ODKv2API.IIxneviaCurrentExtension current
        {
            get { return m_CurrentExtension; }
        }

        /// <summary>Closes the app and launches it again once all its windows are closed.</summary>
        public void relaunch()
        {
            IxneviaExtensions.Relaunch(m_AppUID);
        }

        /// <summary>
        /// Both events start with an empty handler, so the delegate is never null even when script
        /// has not subscribed.
        /// </summary>
        public event System.EventHandler onAppInstalled = new System.EventHandler(
            (object param0, System.EventArgs param1) => {});

        public event System.EventHandler onAppUninstalled = new System.EventHandler(
            (object param0, System.EventArgs param1) => {});

        /// <summary>
        /// Answers synchronously with one argument, an array holding only the extensions that
        /// convertExtensions counts as installed.
        /// </summary>
        public void getExtensions(ODKv2API.JSFunctionDescriptor i_Callback)
        {
            ExtensionData[] extensions = LoginSession.Instance.ExtensionDataManager.GetExtensions();
            ExtensionDataInternal[] res = convertExtensions(extensions);
            i_Callback.Invoke(new object[] { res });
        }

        /// <summary>
        /// Decides installed state per extension type. For an Overlay it checks the dock for a
        /// button named "Extension_" plus the UID, or one named by the metadata name. For a Tile it
        /// stays false, so tiles are never listed. Any other type uses its own IsInstalled flag.
        /// Example: an Overlay with UID "abc" is listed if the dock holds "Extension_abc".
        /// </summary>
        private ExtensionDataInternal[] convertExtensions(ExtensionData[] exts)
        {
            List<ExtensionDataInternal> vLst =
                new List<ExtensionDataInternal>(exts.Length);

            for (int i = 0; i < exts.Length; i++)
            {
                var ext = exts[i];

                bool isInstalled = false;
                if (ext.Type == ExtensionType.Overlay)
                {
                    isInstalled =
                        ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager.ButtonExistsInDock("Extension_" + ext.UID) ||
                        ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager.ButtonExistsInDock(((ExtensionBasicMetadata)ext.Metadata).Name);
                }
                else if (ext.Type != ExtensionType.Tile)
                {
                    isInstalled = ext.IsInstalled;
                }

                if (isInstalled)
                {
                    ExtensionDataInternal newExt = convertExtension(ext);
                    vLst.Add(newExt);
                }
            }

            return vLst.ToArray();
        }

        /// <summary>
        /// Copies the listed fields into a new script-facing object and leaves the source record
        /// untouched.
        /// </summary>
        private static ExtensionDataInternal convertExtension(ExtensionData ext)
        {
            ExtensionDataInternal newExt = new ExtensionDataInternal()
            {
                IsEnabled = ext.IsEnabled,
                IsUnpacked = ext.IsUnpacked,
                ManifestVersion = ext.ManifestVersion,
                Metadata = ext.Metadata,
                PathOnDisk = ext.PathOnDisk,
                Type = ext.Type,
                UID = ext.UID,
                LoadError = ext.LoadError
            };
            return newExt;
        }

        /// <summary>
        /// Opens a folder picker filtered to "*.opk" files, starting from the last package folder
        /// used. On OK it stores the folder of the chosen file and installs from that file. The
        /// callback is passed into the dispatcher action, so the picker delegate can later reply to
        /// script.
        /// </summary>
        public void installExtension(ODKv2API.JSFunctionDescriptor i_Callback)
        {
            BrowserView.Dispatcher.Invoke(new Action<ODKv2API.JSFunctionDescriptor>((ODKv2API.JSFunctionDescriptor callback) =>
            {
                WindowFolderPicker m_FolderPicker = WindowsManager.Instance.OpenWindow<WindowFolderPicker>();
                ((WindowFolderPickerViewModel)m_FolderPicker.DataContext).ButtonOKCallback = new WindowFolderPickerViewModel.ButtonCallback(delegate(string path)
                {
                    // Stores the parent directory, not the file, so the next picker opens in the
                    // folder that held the package.
                    SettingsBL.StaticODK.LastInstalledPackagesPath.Value = Path.GetDirectoryName(path);
                    SettingsBL.StaticODK.SaveAsync();
                    installExtension(path, callback);
                });
                m_FolderPicker.Initialize(SettingsBL.StaticODK.LastInstalledPackagesPath.Value, "*.opk", false, true);
            }), i_Callback);
        }

        /// <summary>
        /// Same picker flow as installExtension, but without a file filter, so a folder is chosen;
        /// that folder is stored and loaded as an unpacked extension.
        /// </summary>
        public void loadUnpackedExtension(ODKv2API.JSFunctionDescriptor i_Callback)
        {
            BrowserView.Dispatcher.Invoke(new Action<ODKv2API.JSFunctionDescriptor>((ODKv2API.JSFunctionDescriptor callback) => 
            { 
                WindowFolderPicker m_FolderPicker = WindowsManager.Instance.OpenWindow<WindowFolderPicker>();
                ((WindowFolderPickerViewModel)m_FolderPicker.DataContext).ButtonOKCallback = new WindowFolderPickerViewModel.ButtonCallback(delegate(string path)
                    {
                        SettingsBL.StaticODK.LastUnpackedPackagesPath.Value = path;
                        SettingsBL.StaticODK.SaveAsync();
                        loadUnpackedExtension(path, callback);                        
                    });
                m_FolderPicker.Initialize(SettingsBL.StaticODK.LastUnpackedPackagesPath.Value, false);
            }), i_Callback);

        }

        /// <summary>
        /// Shares the last-unpacked-folder setting with loadUnpackedExtension, so both pickers open
        /// where the other left off.
        /// </summary>
        public void packExtension(ODKv2API.JSFunctionDescriptor i_Callback)
        {
            BrowserView.Dispatcher.Invoke(new Action<ODKv2API.JSFunctionDescriptor>((ODKv2API.JSFunctionDescriptor callback) =>
            {
                WindowFolderPicker m_FolderPicker = WindowsManager.Instance.OpenWindow<WindowFolderPicker>();
                ((WindowFolderPickerViewModel)m_FolderPicker.DataContext).ButtonOKCallback = new WindowFolderPickerViewModel.ButtonCallback(delegate(string path)
                {
                    SettingsBL.StaticODK.LastUnpackedPackagesPath.Value = path;
                    SettingsBL.StaticODK.SaveAsync();
                    packExtension(path, callback);
                });
                m_FolderPicker.Initialize(SettingsBL.StaticODK.LastUnpackedPackagesPath.Value, false);
            }), i_Callback);

        }

        /// <summary>
        /// The callback fires with no arguments once the manager's update check runs its
        /// continuation.
        /// </summary>
        public void updateExtensions(ODKv2API.JSFunctionDescriptor i_Callback)
        {
            LoginSession.Instance.ExtensionDataManager.CheckForUpdates(() => i_Callback.Invoke());
        }

        /// <summary>
        /// Enables or disables one extension and replies to script. Enabling re-reads it from disk
        /// through enableExtension. Disabling closes the running instance and removes its dock
        /// button, but only when that button exists. If the requested state equals the current one,
        /// neither branch runs; settings are still written and success is still reported.
        /// </summary>
        public void changeExtensionEnableState(string uid, bool state, ODKv2API.JSFunctionDescriptor callback)
        {
            ExtensionData ext = LoginSession.Instance.ExtensionDataManager.GetExtension(uid);
            if (ext != null)
            {
                if (!ext.IsEnabled && state)
                {
                    // May return null. In that case enableExtension has already sent the error
                    // reply, and the null check below skips a second reply.
                    ext = enableExtension(callback, ext);
                }
                else if (ext.IsEnabled && (!state))
                {
                    string btnName = "Extension_" + uid;
                    ButtonDock btn = ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager.GetButton(btnName, true);
                    if (btn != null)
                    {
                        Extension extension = AppCenter.Instance.ExtensionManager.GetExtension(uid);

                        // The running extension is closed and its dock button removed on the
                        // application's UI thread, because both are UI objects.
                        Application.Current.Dispatcher.Invoke(new Action<Extension, ButtonDock>((extensionToClose, btn2) => 
                        {
                            if (extensionToClose != null)
                            {
                                extensionToClose.Close();
                                extensionToClose.Dispose();
                            }
                        
                            ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager.RemoveDockButton(btn2, false, true);
                        }), extension, btn);
                    }

                }

                if (ext != null)
                {
                    // A record flagged with a load error is reported as an error, and its enable
                    // setting is left unchanged.
                    if (ext.LoadError)
                    {
                        callback.Invoke(new { status = "error" });
                        return;
                    }
                    else
                    {
                        updateExtensionEnableSettings(state, ext);

                        var convertedExt = convertExtension(ext);
                        callback.Invoke(new ExtensionChangeSuccessMessage(convertedExt));
                        return;
                    }
                }
            }
            else
            {
                callback.Invoke(new { status = "error", reason = "extension not found" });
            }
        }

        /// <summary>
        /// Updates the in-memory flag, tells the manager, and writes the persisted flag
        /// synchronously. Unpacked extensions are matched in settings by disk path. Packaged ones
        /// are matched by UID.
        /// </summary>
        private static void updateExtensionEnableSettings(bool state, ExtensionData ext)
        {
            ext.IsEnabled = state;
            LoginSession.Instance.ExtensionDataManager.NotifyExtensionEnabled(ext, state);

            if (ext.IsUnpacked)
            {
                var found = SettingsBL.StaticODK.InstalledUnpackedExtensions.Value.Find(item => item.Path == ext.PathOnDisk);
                // An unpacked folder with no saved entry is skipped, so only its in-memory state
                // changes.
                if (found != null)
                {
                    found.IsDisabled = !state;
                    SettingsBL.StaticODK.SaveSync();
                }
            }
            else
            {
                var found = SettingsBL.StaticODK.InstalledExtensions.Value.Find(item => item.UID == ext.UID);
                found.IsDisabled = !state;
                SettingsBL.StaticODK.SaveSync();
            }
        }

        /// <summary>
        /// Re-reads the extension from its disk path, then keeps the unpacked flag and path from
        /// the old record and marks it enabled. If the freshly read UID differs from the stored
        /// one, the old registration is replaced by the new. Otherwise the same UID is loaded
        /// again. Returns null after sending an error reply when the path no longer yields an
        /// extension.
        /// </summary>
        private static ExtensionData enableExtension(ODKv2API.JSFunctionDescriptor callback, ExtensionData ext)
        {
            ExtensionData converted = LoginSession.Instance.ExtensionDataManager.TestAndPrepareExtensionFromPath(ext.PathOnDisk, false);
            
            if (converted == null)
            {
                callback.Invoke(new { status = "error", reason = "extension not found" });
            }
            else
            {
                converted.IsUnpacked = ext.IsUnpacked;
                converted.IsEnabled = true;
                converted.PathOnDisk = ext.PathOnDisk;

                if (converted.UID != ext.UID)
                {
                    LoginSession.Instance.ExtensionDataManager.UnregisterExtension(ext);
                    LoginSession.Instance.ExtensionDataManager.RegisterExtension(converted);
                }
                else
                {
                    LoginSession.Instance.ExtensionDataManager.LoadExtension(converted, true, true);
                }
            }

            return converted;
        }

        /// <summary>
        /// Runs on the browser view's dispatcher. It queries the marketplace for the package behind
        /// the UID, and uninstalls at once if the query already succeeded. Otherwise it waits for
        /// the result object to report success through PropertyChanged.
        /// </summary>
        public void uninstall(string i_UID, ODKv2API.JSFunctionDescriptor i_Callback)
        {
            BrowserView.Dispatcher.Invoke(new Action<string>((uid) =>
                {
                    MarketplacePackageQueryResult rs = LoginSession.Instance.MarketplaceService.QueryPackageId(uid);

                    if (rs.State == eMarketplaceResultState.Success)
                    {
                        doUninstall(uid, i_Callback, rs);
                    }
                    else
                    {
                        // Declared before assignment so the delegate can refer to itself and
                        // unsubscribe.
                        PropertyChangedEventHandler handler = null;
                        handler = delegate(object sender, PropertyChangedEventArgs args)
                        {
                            MarketplacePackageQueryResult result = (MarketplacePackageQueryResult)sender;
                            if (result.State == eMarketplaceResultState.Success)
                            {
                                // Detaching before doUninstall makes the uninstall run once, even
                                // if the result raises further property changes.
                                result.PropertyChanged -= handler;
                                doUninstall(uid, i_Callback, result);
                            }
                        };
                        rs.PropertyChanged += handler;
                    }
                }), i_UID);
        }

        private static readonly string s_Event_AppInstalled = "onAppInstalled";

        private static readonly string s_Event_AppUninstalled = "onAppUninstalled";

        /// <summary>
        /// Marks the marketplace package as removing, closes any running instance, unregisters the
        /// extension, then marks the package as removed. The package is used only when the query
        /// returned exactly one entry. With zero or several, local removal still happens without
        /// marketplace marking. The callback always fires, even when the UID is unknown locally.
        /// </summary>
        private void doUninstall(string i_UID, ODKv2API.JSFunctionDescriptor i_Callback, MarketplacePackageQueryResult i_PackageQueryResult)
        {
            MarketplacePackage package = null;
            
            if (i_PackageQueryResult.Packages.Length == 1)
            {
                package = i_PackageQueryResult.Packages[0].Package;
            }

            if (package != null)
            {
                package.MarkAsRemoving();
            }

            ExtensionData ext = LoginSession.Instance.ExtensionDataManager.GetExtension(i_UID);
            if (ext != null)
            {
                Extension extension = AppCenter.Instance.ExtensionManager.GetExtension(i_UID);
                if (extension != null)
                {
                    extension.Close();
                }

                LoginSession.Instance.ExtensionDataManager.UnregisterExtension(ext);
            }


            if (package != null)
            {
                package.MarkAsRemoved();
            }
            
            i_Callback.Invoke();
        }

        /// <summary>
        /// An unknown UID is ignored without any reply, since this method takes no callback.
        /// </summary>
        public void launch(string i_UID, object i_Parameter = null)
        {
            BrowserView.Dispatcher.Invoke(new Action<string>((uid) =>
            {
                Extension extension = AppCenter.Instance.ExtensionManager.GetExtension(uid);
                if (extension != null)
                {
                    extension.Launch(i_Parameter);
                }
            }), i_UID);
        }

        /// <summary>
        /// Like launch, does nothing for a UID with no loaded extension.
        /// </summary>
        public void showDevTools(string i_UID)
        {
            BrowserView.Dispatcher.Invoke(new Action<string>((uid) =>
            {
                Extension extension = AppCenter.Instance.ExtensionManager.GetExtension(uid);
                if (extension != null)
                {
                    extension.OpenDevToolsWindow();
                }
            }), i_UID);
        }

        /// <summary>
        /// Zips a validated extension folder next to itself, naming the file after the metadata
        /// name with extension "opk". Example: folder C:\dev\MyApp whose metadata name is "MyApp"
        /// becomes C:\dev\MyApp.opk. When the folder fails validation it returns before packing and
        /// sends no reply.
        /// </summary>
        private void packExtension(string i_Path, ODKv2API.JSFunctionDescriptor i_Callback)
        {
            ExtensionData res = LoginSession.Instance.ExtensionDataManager.TestAndPrepareExtensionFromPath(i_Path, false);

            if (res == null)
            {
                return;
            }

            string sourceFolderName = Path.ChangeExtension(((ExtensionBasicMetadata)res.Metadata).Name, "opk");

            DirectoryInfo di = new DirectoryInfo(i_Path);
            string zipFileName = Path.Combine(di.Parent.FullName, sourceFolderName);

            try
            {
                // A write-permission failure gets its own message naming the target path. Any
                // other exception is logged in full and shown with the file name. Either way the
                // callback still fires below.
                FilesHelper.PackZip(zipFileName, i_Path);
            }
            catch (UnauthorizedAccessException)
            {
                s_Logger.LogError("Error packing extension (No authorization) to: {0}", zipFileName);

                MessageBoxWindowProperties winProperties = new MessageBoxWindowProperties()
                {
                    MessageIconType = eMessegeBoxIcon.ERROR,
                    WindowTitle = "Error",
                    MessageBodyText = "No authorization to write to: " + zipFileName + ", place the directory where we have authorization.",
                    ShowMessageBodyText = true,
                    ShowMessageTitle = false,
                    ShowButtonLeft = false,
                    ShowButtonRight = true,
                    CloseWindowOnLeftButtonClicked = true,
                    ButtonRightText = "OK",
                    CallbackCloseButtonClicked = null,
                    CallbackRightButtonClicked = null,
                    LostFocusCancelsMessagebox = true
                };

                LoginSession.Instance.WindowsManagerBL.DoOpenNotificationWindow(winProperties, eWindowID.WindowID_MessagesBox);
            }
            catch (Exception ex)
            {
                s_Logger.LogError("Error packing extension to: {0}, exception: {1}", zipFileName, ex.ToString());

                MessageBoxWindowProperties winProperties = new MessageBoxWindowProperties()
                {
                    MessageIconType = eMessegeBoxIcon.ERROR,
                    WindowTitle = "Error",
                    MessageBodyText = "Error writing file: " + sourceFolderName,
                    ShowMessageBodyText = true,
                    ShowMessageTitle = false,
                    ShowButtonLeft = false,
                    ShowButtonRight = true,
                    CloseWindowOnLeftButtonClicked = true,
                    ButtonRightText = "OK",
                    CallbackCloseButtonClicked = null,
                    CallbackRightButtonClicked = null,
                    LostFocusCancelsMessagebox = true
                };

                LoginSession.Instance.WindowsManagerBL.DoOpenNotificationWindow(winProperties, eWindowID.WindowID_MessagesBox);
            }

            i_Callback.Invoke();
        }

        /// <summary>
        /// Installs a package file and registers it as enabled. The callback is optional. Script
        /// receives status "error" when the manager returns nothing, and "success" otherwise.
        /// </summary>
        private void installExtension(string i_Path, ODKv2API.JSFunctionDescriptor i_Callback)
        {
            ExtensionData res = LoginSession.Instance.ExtensionDataManager.InstallExtensionFromPath(i_Path, false);
            if (res == null)
            {
                if (i_Callback != null)
                {
                    i_Callback.Invoke(new { status = "error" });
                }
                return;
            }

            res.IsEnabled = true;
            LoginSession.Instance.ExtensionDataManager.RegisterExtension(res);

            if (i_Callback != null)
            {
                i_Callback.Invoke(new { status = "success" });
            }
        }

        /// <summary>
        /// Creates an extension record from an unpacked folder, registers it enabled, and raises
        /// the installed notification, which reaches script through Instance_ExtensionInstalled. If
        /// the folder yields no record it returns without replying.
        /// </summary>
        private void loadUnpackedExtension(string i_Path, ODKv2API.JSFunctionDescriptor i_Callback)
        {
            ExtensionData res = LoginSession.Instance.ExtensionDataManager.CreateUnpackedExtensionFromPath(i_Path);
            if (res == null)
            {
                return;
            }

            res.IsEnabled = true;
            LoginSession.Instance.ExtensionDataManager.RegisterExtension(res);

            LoginSession.Instance.ExtensionDataManager.FireExtensionInstalled(res);

            if (i_Callback != null)
            {
                i_Callback.Invoke(new { status = "success" });
            }
        }

        /// <summary>
        /// Replies with an error when the UID is unknown or is not a Service extension. Otherwise
        /// it builds the service descriptor and sends it through a special invocation on the
        /// underlying callback object.
        /// </summary>
        public void getService(string i_UID, ODKv2API.JSFunctionDescriptor i_Callback)
        {
            var ext = LoginSession.Instance.ExtensionDataManager.GetExtension(i_UID);

            if (ext == null)
            {
                i_Callback.Invoke(new { status = "error", reason = "service extension with the given id not found." });
                return;
            }

            if (ext.Type != ExtensionType.Service)
            {
                i_Callback.Invoke(new { status = "error", reason = "extension with the given id is not a service extension." });
                return;
            }

            // Service extensions are expected to carry ODKServiceSettings as their data.
            var serviceSettings = (IxneVia.Client.BL.ODKAdapters.ODKServiceSettings)ext.Data;
            var service = new IxneVia.Client.BL.ODKAdapters.ServiceObjectData()
            {
                Type = serviceSettings.Object.Type,
            };
            // Resolves the assembly path against the extension folder and normalizes it. Example:
            // folder C:\ext\svc with assembly "bin\S.dll" gives C:\ext\svc\bin\S.dll.
            service.AssemblyFile = Path.GetFullPath(Path.Combine(ext.PathOnDisk, serviceSettings.Object.AssemblyFile));

            ((OWCefFunctionDescriptor)(object)i_Callback).InvokeSpecial("GetServiceCallback", "service", service);
        }

        /// <summary>
        /// Skins are announced as "onSkinInstalled" under "skins"; every other type goes out as
        /// onAppInstalled with an empty target. Both carry only the UID.
        /// </summary>
        private void Instance_ExtensionInstalled(object sender, ExtensionInstalledEventArgs e)
        {
            if (e.ExtensionData.Type == ExtensionType.Skin)
            {
                InvokeEvent("onSkinInstalled", new { uid = e.ExtensionData.UID }, "skins");
            }
            else
            {
                InvokeEvent(s_Event_AppInstalled, new { uid = e.ExtensionData.UID }, "");
            }
        }

        /// <summary>
        /// Mirrors the install handler: skins raise "onSkinUninstalled" under "skins", and all
        /// others raise onAppUninstalled, each with the UID.
        /// </summary>
        private void Instance_ExtensionRemoved(object sender, ExtensionRemovedEventArgs e)
        {
            if (e.ExtensionData.Type == ExtensionType.Skin)
            {
                InvokeEvent("onSkinUninstalled", new { uid = e.ExtensionData.UID }, "skins");
            }
            else
            {
                InvokeEvent(s_Event_AppUninstalled, new { uid = e.ExtensionData.UID }, "");
            }
        }
    }
}
