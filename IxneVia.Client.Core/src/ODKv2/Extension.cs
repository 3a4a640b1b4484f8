using Ixnevia.Extensions;
using IxneVia.Client.CommonUtils.Helper;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.CommonUtils;
using System.IO;
using IxneVia.Client.BL.Framework;
using System.Windows.Threading;

namespace IxneVia.Client.Core.ODKv2
{
    /// <summary>
    /// Extension gateway to the OW client
    /// management and interaction of extensions occurs here
    /// </summary>    
    public abstract class Extension : IExtension
    {
        /// <summary>
        /// The service is static and shared by every extension. The first non-null service passed
        /// to a constructor is kept, and later ones are ignored.
        /// </summary>
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public event EventHandler<ScriptResultEventArgs> ScriptExecuted;
        protected static IExtensionsService _service;
        protected readonly string _uid;
        protected bool _disposed;

        public enum AppLaunchSource
        {
            dock,
            store,
            hotkey,
            desktopshortcut,
            startmenu,
            commandline,
            autolaunch,
            tray,
            odk,
            urlscheme,
            unknown
        }

        /// <summary>
        /// unique extension data
        /// </summary>
        public virtual IExtensionData ExtensionData { get; private set; }

        /// <summary>
        /// Extension data
        /// </summary>
        public IExtensionData Data => ExtensionData;

        protected Extension OldExtension { get; private set; }

        /// <summary>
        /// Required for requests that need to take place on the main thread.
        /// </summary>
        public virtual ProcessQueue<Action> InvokeEventsThread
        {
            get { return null; }
        }

        #region IExtension
        /// <summary>For the apps that keep to the service an earlier app was made with.</summary>
        protected Extension(IExtensionData extensionData) : this(null, extensionData) { }

        public Extension(IExtensionsService service, IExtensionData extensionData)
        {
            // The static Launch methods depend on this field, so they throw if no extension has
            // been constructed yet.
            _service = _service ?? service;          
            // The constructor casts to IInternalExtensionData and throws if extensionData does not
            // implement it.
            _uid = ((IInternalExtensionData)extensionData).UID;
            ExtensionData = extensionData;
        }

        /// <summary>
        /// launch an application extension from a third party
        /// </summary>
        public void Launch(LaunchAppParameters.OriginCaller origin, object parameter = null, bool silent = true)
        {
            _service.LaunchApp(_uid, new LaunchAppParameters { Origin = origin, Parameter = parameter }, silent);
        }

        /// <summary>
        /// The dock button's click: launches the app as from the dock.
        /// </summary>
        public void Launch(object sender, System.Windows.RoutedEventArgs e) => Launch(LaunchAppParameters.OriginCaller.Dock);

        /// <summary>
        /// Launches this app with a bare parameter, through the service like any other launch.
        /// </summary>
        internal bool Launch(object i_Parameter) => Launch(_uid, i_Parameter);

        /// <summary>
        /// launch an application extension
        /// </summary>
        internal static bool Launch(string uid, object parameter = null, bool silent = true)
        {
            // Errors are logged and turned into false, so the caller only learns that the launch
            // failed.
            try
            {
                return _service.LaunchApp(uid, parameter, silent);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Launch Extension error:  " + uid, ex);
                return false;
            }
        }

        /// <summary>
        /// should be called on the UI thread
        /// </summary>
        internal bool LaunchUIThread(object i_Parameter, bool silent = true)
        {
            // Launching from any thread other than the app dispatcher's is an error, not a silent
            // switch to the right thread.
            if (!_service.AppDispatcher.CheckAccess())
                throw new Exception("Launching app on invalid thread!");

            try
            {
                // Launch errors are shown to the user through the service; they are not rethrown.
                DoLaunch(i_Parameter, silent);
                return true;
            }
            catch (Exception ex)
            {
                ShowLaunchExceptionErrorMessage(ex);
                return false;
            }
        }

        internal void ShowLaunchExceptionErrorMessage(Exception ex)
        {
            ShowLaunchExceptionErrorMessage(ex, this._uid, this.ExtensionData);
        }

        internal static void ShowLaunchExceptionErrorMessage(Exception ex, string uid, IExtensionData data)
        {
            _service.LaunchErrorMessage(uid, data, ex);
        }

        /// <summary>
        /// Overrides should call the base method so the service is told about the launch.
        /// </summary>
        protected virtual void DoLaunch(object i_Parameter, bool silent = true) 
        {
            _service?.OnExtensionLaunched(this);
        }

        public virtual Task CheckExtensionIntegrity()
        {
            return Task.CompletedTask;
        }

        public abstract void Close();

        /// <summary>
        /// extension version
        /// </summary>
        public Version Version
        {
            get
            {
                return ExtensionData?.Version;
            }
        }

        /// <summary>
        /// executes javascript on the extension
        /// </summary>
        public bool ExecuteScriptAsync(string script, string windowId = null)
        {
            string s;
            return ExecuteScriptAsync(script, windowId, out s);
        }

        public virtual bool ExecuteScriptAsync(string script, string windowId, out string error)
        {
            // This default reports failure; only subclasses that override it run scripts.
            error = "not implemented";
            return false;
        }

        /// <summary>
        /// return a file stream to the given relative file path
        /// </summary>
        public virtual Stream GetResource(string relativePath)
        {
            // Relative paths containing ".." are caught by the containment check. Paths outside
            // the folder throw rather than return null, unlike GetExtensionResourcePath.
            var fullPath = Path.Combine(this.ExtensionData.PathOnDisk, relativePath);
            if (!IsInsideFolder(this.ExtensionData.PathOnDisk, fullPath))
            {
                throw new UnauthorizedAccessException("Resource path is outside of the extension folder: " + relativePath);
            }
            // The file is opened with ReadWrite sharing so that it can still be read while another
            // handle is writing to it.
            return File.Open(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        /// <summary>
        /// This check is the same as the one in IxneviaCurrentExtension. The trailing separator
        /// stops prefix-named sibling folders from matching, and case is ignored.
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
        /// unique extension id
        /// </summary>
        public string UID
        {
            get
            {
                return ((IInternalExtensionData)ExtensionData).UID;
            }
        }

        /// <summary>
        /// if the extension is currently running
        /// </summary>
        public abstract bool IsRunning { get; }

        internal virtual void Show() { }
        internal virtual void Hide() { }

        /// <summary>
        /// is the extension UI visible
        /// </summary>
        internal abstract bool IsVisible { get; }

        /// <summary>
        /// disposing the object as it is no longer required
        /// </summary>
        public virtual void Dispose()
        {
            // Clearing the event drops all subscribers, so no script results are raised after
            // Dispose.
            this._disposed = true;
            this.ScriptExecuted = null;
        }
        #endregion

        internal void SetExtensionData(IExtensionData i_ExtensionData)
        {
            this.ExtensionData = i_ExtensionData;
        }

        internal virtual void OpenDevToolsWindow(string i_WindowName = "", bool openAsCEFDefaultStyle = false)
        {
        }

        internal void SetUpdatedExtension(Extension i_OldExtension)
        {
            this.OldExtension = i_OldExtension;
        }

        /// <summary>
        /// Returns null when there is no data, when the path leaves the extension folder, or when
        /// the file does not exist, so callers only ever get an existing file.
        /// </summary>
        public string GetExtensionResourcePath(string i_Path)
        {
            if (ExtensionData == null)
            {
                return null;
            }

            string filePath = Path.Combine(ExtensionData.PathOnDisk, i_Path);

            if (!IsInsideFolder(ExtensionData.PathOnDisk, filePath))
            {
                return null;
            }

            if (File.Exists(filePath))
            {
                return filePath;
            }

            return null;
        }

        public virtual void OnBeforeChildProcessLaunch(string url, Dictionary<string, string> commandLine)
        {
        }

        public virtual bool IsTargetForGame(int gameClassId)
        {
            return false;
        }

        internal void NotityTestResult(int sciptId, object result)
        {
            ScriptExecuted?.Invoke(this, new ScriptResultEventArgs(sciptId,result));
        }
    }
}
