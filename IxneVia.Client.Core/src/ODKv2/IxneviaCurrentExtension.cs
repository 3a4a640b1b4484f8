/*
 * Gives an extension's web page JavaScript-callable methods about the extension that hosts it: its
 * manifest and converted data, an extra object's assembly description, URL protocol repair,
 * self-uninstall approval, the phased rollout percent and stored email hashes. Most methods answer
 * through a callback with a success flag and an error text, and report failures that way rather
 * than throwing to the page. getExtraObject resolves the assembly path inside the extension folder
 * and may defer its reply to the browser's dispatcher so that the hosting window handle can be
 * filled in. generateUserEmailHashes hashes a normalized email and hands the result to
 * setUserEmailHashes, which stores it under the extension UID.
 */
using System;
using System.IO;
using Ixnevia.Extensions;
using IxneVia.BL.Interfaces.Settings.Extensions;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Windows;
using Ixnevia.Cef.API;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.ODK.Common.ODKv2API;
using ODKv2API;
using IIxneviaCurrentExtension = Ixnevia.ODK.Common.ODKv2API.IIxneviaCurrentExtension;

namespace IxneVia.Client.Core.ODKv2
{
    internal class IxneviaCurrentExtension:ODKv2APILocalHelper, IIxneviaCurrentExtension
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        internal IxneviaCurrentExtension(IWebBrowser i_BrowserView, IExtension i_Extension, ODKv2APILocalHelper parent, string propertyName)
            : base(i_BrowserView, i_Extension, parent, propertyName)
        {

        }

        protected override string Name
        {
            get { return "ODKv2CurrentExtension"; }
        }

        /// <summary>
        /// Each guard replies with a failure and stops, in this order: no calling extension, no
        /// support for extra objects, no extra object table, then no entry under i_Name.
        /// </summary>
        public void getExtraObject(string i_Name, JSFunctionDescriptor i_Callback)
        {
            if (this.Extension == null || this.WebAppExtension?.ExtensionData == null)
            {
                i_Callback?.Invoke(new { success = false, error = "error", message = "Not called from the scope of an extension." });
                return;
            }

            // The extension's inner Data must implement ISupportsExtraObjects to declare extra
            // objects, so any other settings type takes the failure branch.
            var extenion = this.Extension.Data?.Data as ISupportsExtraObjects;
            if (extenion == null)
            {
                i_Callback.Invoke(new {success = false, error = "error", message = "The extension does not support extra objects"});
                return;
            }

            if (extenion.ExtraObjects == null)
            {
                i_Callback.Invoke(new {success = false, error = "error", message = "The extension does not include extra objects"});
                return;
            }

            ServiceObjectData item;
            if (!extenion.ExtraObjects.TryGetValue(i_Name, out item))
            {
                i_Callback.Invoke(new {success = false, error = "error", message = "The extension does not include an extra object by the name '" + i_Name + "'"});
                return;
            }

            // A new ServiceObjectData is built instead of returning the stored entry, so the
            // stored AssemblyFile keeps its relative form. For example, PathOnDisk "C:\Ext\A" and
            // AssemblyFile "bin\P.dll" give "C:\Ext\A\bin\P.dll", while "..\B\P.dll" resolves to
            // "C:\Ext\B\P.dll" and is rejected below.
            var itemToReturn = new ServiceObjectData() {Type = item.Type};
            itemToReturn.AssemblyFile = Path.GetFullPath(Path.Combine(this.Extension.Data.PathOnDisk, item.AssemblyFile));
            if (!IsInsideFolder(this.Extension.Data.PathOnDisk, itemToReturn.AssemblyFile))
            {
                i_Callback.Invoke(new {success = false, error = "error", message = "The extra object '" + i_Name + "' points outside of the extension folder"});
                return;
            }
            // In a 64-bit process the plugin is validated, then a sibling file with "64" appended
            // to its name is preferred: "C:\Ext\A\bin\P.dll" becomes "C:\Ext\A\bin\P64.dll" if
            // that file exists. Any exception in this lookup keeps the original path.
            if (OSInfoHelper.Is64BitProcess())
            {
                PluginPlatformValidator.Validate64BitPlugin(this.WebAppExtension.Data as ExtensionData, itemToReturn.AssemblyFile);
                try
                {
                    var suffix = Path.GetFileNameWithoutExtension(itemToReturn.AssemblyFile) + "64";
                    var tempAssemblyFile = Path.Combine(Path.GetDirectoryName(itemToReturn.AssemblyFile), suffix + Path.GetExtension(item.AssemblyFile));
                    if (File.Exists(tempAssemblyFile))
                    {
                        if (s_Logger.LogVerboseEnabled)
                        {
                            s_Logger.LogVerbose($"(64Bit) replace plugin path from {itemToReturn.AssemblyFile} -> {tempAssemblyFile}");
                        }
                        itemToReturn.AssemblyFile = tempAssemblyFile;
                    }
                }
                catch
                {
                    //Do nothing  - revert to 32 dll
                }
            }
            // The handle stays 0 unless the page is hosted in an IODKWindow and the deferred
            // branch below can read that window's handle.
            itemToReturn.NativeWindowHandle = 0;

            var callBackHolder = (OWCefFunctionDescriptor) i_Callback;

            // For a foreground page whose control sits in an IODKWindow, the reply is queued on
            // the browser's dispatcher so it runs after the window is set. If the control is gone
            // by then, no reply is sent at all; if reading the handle throws, the reply still goes
            // out with handle 0.
            if (BrowserView != null && BrowserView.Control != null && !BrowserView.IsBackgroundPage && BrowserView.Control.GetParent() is IODKWindow)
            {
                //Wait for the window to be set
                BrowserView?.Dispatcher?.BeginInvoke(new Action<JSFunctionDescriptor, IWebBrowser>((JSFunctionDescriptor callback, IWebBrowser browser) =>
                {
                    try
                    {
                        if (BrowserView.Control == null)
                        {
                            return;
                        }
                        var addin = BrowserView.Control.GetParent() as IODKWindow;
                        if (addin != null)
                        {
                            itemToReturn.NativeWindowHandle = addin.Handle.ToInt64();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    //Make the call, this time with the correct window handle
                    callBackHolder.InvokeServiceCallback("object", itemToReturn);
                }), i_Callback, BrowserView);
            }
            else
            {
                // Background pages and pages outside an IODKWindow get the reply at once, with
                // handle 0.
                callBackHolder.InvokeServiceCallback("object", itemToReturn);
            }
        }

        /// <summary>
        /// The root gets a trailing separator so that "C:\Ext\A" does not match "C:\Ext\AB\x.dll".
        /// An empty folder is treated as the current directory, and letter case is ignored in the
        /// comparison.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The manifest is the WebAppExtension's ExtensionData, wrapped with Success set to true.
        /// </summary>
        public void getManifest(JSFunctionDescriptor callback)
        {
            if (Extension == null)
            {
                callback.Invoke(new {success = false, error = "error", message = "Not called from the scope of an extension."});
            }
            else
            {
                IxneviaExtensions.ExtensionDataWithSuccess result = new IxneviaExtensions.ExtensionDataWithSuccess(WebAppExtension.ExtensionData);
                result.Success = true;
                callback.Invoke(result);
            }
        }

        public void repairUrlProtocol(JSFunctionDescriptor<JSFunctionBaseResult> callback)
        {
            try
            {
                // protocol is null both when the settings are not WebAppSettings and when no URL
                // protocol is declared; both cases get the same failure reply.
                var settings = WebAppExtension.ExtensionData.Data as WebAppSettings;
                var protocol = settings?.UrlProtocol;
                if (protocol == null)
                {
                    callback?.Invoke(new JSFunctionBaseResult { Success = false, Error = "extension url protocol scheme is not defined"});
                }
                else
                {
                    var info = new Ixnevia.Extensions.URLProtocolRegistration.ProtocolInfo
                    {
                        UID = UID,
                        Name = Extension.Data.DisplayName,
                        Schemes = protocol.GetAll()
                    };

                    // All declared schemes are registered under this extension's UID and display
                    // name; any exception here becomes a failure result carrying its message.
                    Ixnevia.Extensions.URLProtocolRegistration.RegisterExtension(info, true);

                    callback?.Invoke(new JSFunctionBaseResult { Success = true });
                }
            }
            catch (Exception ex)
            {
                callback?.Invoke(new JSFunctionBaseResult { Success = false, Error = ex.Message });
            }

        }

        /// <summary>
        /// Only apps marked as self-uninstall-only may approve; any other caller is logged and
        /// ignored, with no reply.
        /// </summary>
        public void approveUninstall()
        {
            if (!Ixnevia.Extensions.Extensions.IsSelfUninstallOnly(UID))
            {
                s_Logger.LogError($"Received approveUninstall request from nonself-uninstalling app [{UID}]!?");
                return;
            }

            // The uninstall and the window close run on the GUI thread. If the uninstall throws,
            // the window is still closed.
            RunOnGUI.RunGUIAsyncWithError(
                () =>
                {
                    AppCenter.Instance?.ExtensionManager?.UninstallExtensionByUid(UID);
                    ParentWindow?.CloseWindow();
                },
                (ex) =>
                {   
                    ParentWindow?.CloseWindow();
                });
        }

        /// <summary>
        /// Unlike the other methods, success here is the string "success" or "error" rather than a
        /// boolean. An explicit version wins over the looked-up one, and a null version is passed
        /// on as "".
        /// </summary>
        public void getPhasedPercent(JSFunctionDescriptor callback, string version = null)
        {
            if (callback == null) return;

            try
            {
                if (WebAppExtension == null)
                {
                    callback?.Invoke(new { success = "error", message = "Couldn't find extension" });
                    return;
                }

                var extVersion = version ?? getExtensionVersion();
                callback?.Invoke(new { success = "success", phase = PartnersHelper.CalculatePhasedPercent(extVersion ?? "") });
            }
            catch (Exception ex)
            {
                callback.Invoke(new { success = "error", message = ex.Message });
            }
        }

        public void getExtensionData(JSFunctionDescriptor callback)
        {
            try
            {
                if (callback == null) return;

                // A null WebAppExtension is passed through to the conversion, and any exception it
                // raises is reported as a failure.
                ExtensionDataInternal convertedExtension = IxneviaExtensions.convertExtension(WebAppExtension?.ExtensionData, WebAppExtension);
                callback?.Invoke(new { success = true, data = convertedExtension });
            }
            catch (Exception ex)
            {
                callback?.Invoke(new { success = false, error = ex.Message });
            }
        }

        /// <summary>
        /// The package version from the update data comes first, then the extension's own Version,
        /// then "". Any exception in the lookup falls back to the extension's Version.
        /// </summary>
        private string getExtensionVersion()
        {
            try
            {
                var update = IxneVia.Client.BL.LoginSession.Instance.PackageUpdateDataManager.GetPackageInfo(WebAppExtension.UID);
                return update?.PackageVersion.ToString() ?? WebAppExtension?.Version?.ToString() ?? "";
            }
            catch
            {
                return WebAppExtension?.Version?.ToString() ?? "";
            }
        }

        /// <summary>
        /// A blank or whitespace email is rejected. Otherwise the email is normalized once, so all
        /// three digests come from the same string, and storing them is left to setUserEmailHashes.
        /// </summary>
        public void generateUserEmailHashes(string email, JSFunctionDescriptor<JSFunctionBaseResult> callback)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                callback?.Invoke(new JSFunctionBaseResult(){Success = false, Error = "email must be provided"});
            }
            else
            {

                var normalizedEmail = EmailHasher.NormalizeEmails(email);

                var hashes = new EmailHashes
                {
                    SHA1 = EmailHasher.StringToSHA1(normalizedEmail),
                    SHA256 = EmailHasher.StringToSHA256(normalizedEmail),
                    MD5 = EmailHasher.StringToMD5(normalizedEmail)
                };

                setUserEmailHashes(hashes, callback);
            }
        }

        public void setUserEmailHashes(EmailHashes emailHashes, JSFunctionDescriptor<JSFunctionBaseResult> callback)
        {
            if (emailHashes == null)
            {
                callback?.Invoke(new JSFunctionBaseResult() { Success = false, Error = "missing email hashes" });
            }
            else
            {
                // Hashes are stored under this extension's UID, and the reported success is the
                // setting manager's return value.
                var success = LoginSession.Instance.NewSettingManager.Extensions.SetExtensionEmailHashes(UID, emailHashes);
                callback?.Invoke(new JSFunctionBaseResult() { Success = success });
            }
        }
    }
}
