using System;
using System.Diagnostics;
using System.Management;
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core
{
    /// <summary>
    /// One row of the task manager: a renderer process of an app window or browser tab.
    /// </summary>
    public class IxneviaTaskInfo
    {
        protected static readonly ILogger s_Logger = LogHelper.GetLogger();

        public enum RendererType
        {
            AppWindow,
            BrowserTab,
            DevToolsTab,
        }

        /// <summary>
        /// The kinds of task the task manager acts on; an app's task is the renderer of one of its
        /// windows.
        /// </summary>
        public static class IxneviaTaskType
        {
            public const RendererType Extension = RendererType.AppWindow;
        }

        public IxneviaTaskInfo(IODKWindow i_Window)
        {
            ODKWindow = i_Window;
        }

        public IODKWindow ODKWindow { get; }
        public IWebBrowser WebBrowser { get; set; }
        public RendererType Type { get; set; }
        public string AppName { get; set; }
        public string AppId { get; set; }
        public int ProcessId { get; set; }
        public string StartUrl { get; set; }
        public string WindowName { get; set; }
        public string WindowId { get; set; }
        public string IconPath { get; set; }
        public string LogPath { get; set; }
        public DateTime DateCreated { get; set; }
        public bool IsMainWindow { get; set; }

        /// <summary>
        /// The renderer's command line, read when the process is set.
        /// </summary>
        public string CommandLine { get; private set; } = string.Empty;

        public bool CanFocus => ODKWindow != null;

        public string DisplayName => string.IsNullOrEmpty(WindowName) ? AppName : string.IsNullOrEmpty(AppName) ? WindowName : AppName + " - " + WindowName;

        public void SetProcess(Process i_Process)
        {
            if (i_Process == null)
                return;

            try
            {
                ProcessId = i_Process.Id;
                using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + i_Process.Id))
                {
                    foreach (ManagementBaseObject obj in searcher.Get())
                        CommandLine = obj["CommandLine"]?.ToString() ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx("reading the command line of renderer " + ProcessId + " failed", ex);
            }

            OnCommandLineReady();
        }

        protected virtual void OnCommandLineReady()
        {
        }
    }
}
