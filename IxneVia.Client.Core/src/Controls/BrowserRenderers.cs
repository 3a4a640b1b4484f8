namespace IxneVia.Client.Core.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using IxneVia.Client.Core.Managers;
    using Ixnevia.Cef.Browser.Views;
    using ODKv2;
    using IxneVia.Client.Core.UserControls;
    using IxneVia.Client.Core.ViewModels.Browser;

    /// <summary>
    /// Keeps the task-manager renderer entries and fills in their display name, type and icon from
    /// the open tabs or the dev-tools window.
    /// </summary>
    public class BrowserRenderers
    {
        private readonly EventHandler<ProcessTerminatedEventArgs> m_ProcessTerminated;

        // this raised when a browser start to navigate somewhere 
        private readonly Action<string> m_BeganNavigation;

        // a list of all the task manager renderers
        private readonly HashSet<IxneviaTaskInfo> m_Renderers = new HashSet<IxneviaTaskInfo>();

        public BrowserRenderers(
            EventHandler<ProcessTerminatedEventArgs> i_ProcessTerminated,
            Action<string> i_BeganNavigation)
        {
            m_ProcessTerminated = i_ProcessTerminated;
            m_BeganNavigation = i_BeganNavigation;
        }

        /// <summary>
        ///     Add a new renderer to the tab manager
        /// </summary>
        /// <param name="i_Ri">renderer info</param>
        /// <param name="i_Items">the item collection to work on</param>
        public void AddTabRendererInfo(IxneviaTaskInfo i_Ri, ItemCollection i_Items)
        {
            lock (m_Renderers)
            {
                // Drop any entry with the same WindowId before adding, so each window id appears
                // at most once however IxneviaTaskInfo compares for equality.
                m_Renderers.RemoveWhere(x => x.WindowId == i_Ri.WindowId);
                m_Renderers.Add(i_Ri);

                // On the UI thread this re-enters the same lock, which Monitor allows. From
                // another thread it only queues the work and returns.
                CalcRenderersInfo(i_Items);
            }
        }

        /// <summary>
        ///     Get the list of renderers
        /// </summary>
        public List<IxneviaTaskInfo> GetRenderersInfo()
        {
            // Returns a new list, so changing it does not change the tracked set.
            lock (m_Renderers)
            {
                return m_Renderers.ToList();
            }
        }

        /// <summary>
        ///     Calculate renderers name and type, over the ui thread
        /// </summary>
        public void CalcRenderersInfo(ItemCollection i_Items)
        {
            // The ItemCollection and browser controls belong to the UI thread. An off-thread call
            // is queued with BeginInvoke and returns at once, so names and types are filled in
            // later.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action<ItemCollection>(CalcRenderersInfo), i_Items);
                return;
            }

            lock (m_Renderers)
            {
                foreach (IxneviaTaskInfo ri in m_Renderers.ToArray())
                {
                    IWebBrowser webControl = null;

                    bool isDevToolsBrowser = false;
                    bool getNameFromDevToolsSearch = false;

                    // check dev tools
                    if (ControlBrowserView.DevToolsWindow != null)
                    {
                        // A window id is the browser's hash code formatted as a string, so it must
                        // be compared in that same form.
                        if (ControlBrowserView.DevToolsWindow.Browser.GetHashCode().ToString() == ri.WindowId)
                        {
                            // remove and add, so we will not have multiple callbacks per browser 
                            ControlBrowserView.DevToolsWindow.Browser.WebBrowser.ProcessTerminated -= m_ProcessTerminated;
                            ControlBrowserView.DevToolsWindow.Browser.WebBrowser.ProcessTerminated += m_ProcessTerminated;

                            ControlBrowserView.DevToolsWindow.Browser.WebBrowser.BeganNavigation -= m_BeganNavigation;
                            ControlBrowserView.DevToolsWindow.Browser.WebBrowser.BeganNavigation += m_BeganNavigation;

                            ri.WindowName = (ControlBrowserView.DevToolsWindow.Tag as IWebBrowserControl).CurrentUrl;

                            // The name is already taken from the dev-tools window, so the tab
                            // search and the extension lookup below are skipped.
                            getNameFromDevToolsSearch = true;
                            isDevToolsBrowser = true;
                        }
                    }

                    if (!getNameFromDevToolsSearch)
                    {
                        // check all other tabs
                        foreach (TabItemWithExtendedProperties tab in i_Items.OfType<TabItemWithExtendedProperties>())
                        {
                            UserControlBrowserPage page = tab.Content as UserControlBrowserPage;

                            if (page.Browser.GetHashCode().ToString() == ri.WindowId)
                            {
                                webControl = page.Browser.WebBrowser;
                                isDevToolsBrowser = (page.DataContext as BrowserTabViewModel).IsDevTools;
                                break;
                            }
                        }

                        // A renderer that matches neither the dev-tools window nor any tab keeps
                        // its previous name, type and icon.
                        if (webControl == null)
                        {
                            continue;
                        }
                    }

                    if (isDevToolsBrowser)
                    {
                        // for dev-tools we first try to find the extension name by the url
                        if (!getNameFromDevToolsSearch)
                        {
                            foreach (ExtensionWebApp ewa in AppCenter.Instance.ExtensionManager.GetRunningExtensions())
                            {
                                // The first running extension that returns a non-empty name wins.
                                // If none does, WindowName keeps its previous value.
                                string name = ewa.GetWindowDisplayNameByDevToolsUrl(webControl.MainFrameUrl);

                                if (!string.IsNullOrEmpty(name))
                                {
                                    ri.WindowName = name;
                                    break;
                                }
                            }
                        }

                        ri.Type = IxneviaTaskInfo.RendererType.DevToolsTab;
                        ri.IconPath = new Uri(
                                "pack://application:,,,/IxneVia.Client.Core;component/Resources/Images/ixnevia-logo.png",
                                UriKind.Absolute)
                            .ToString();
                    }
                    else
                    {
                        ri.WindowName = webControl.Control.CurrentUrl;
                    }
                }
            }
        }

        /// <summary>
        ///     Remove a renderer from the renderers collection
        /// </summary>
        /// <param name="i_BrowserView">the browser view whose renderer to remove</param>
        public void RemoveRendererForBrowserView(IWebBrowser i_BrowserView)
        {
            // Removes every matching entry, and does nothing when none match.
            lock (m_Renderers)
            {
                // by pointer or hash code 
                m_Renderers.RemoveWhere(x => x.WebBrowser == i_BrowserView ||
                                             x.WindowId == i_BrowserView.GetHashCode().ToString());
            }
        }
    }
}
