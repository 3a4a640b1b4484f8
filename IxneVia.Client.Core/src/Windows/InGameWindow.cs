using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls.Primitives;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser.Views.Controls;
using Ixnevia.Cef.Browser.Views.Controls.OSR;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Web;
using Xilium.CefGlue;
using WindowVisibiltyType = IxneVia.Client.Core.Windows.WindowUtils.WindowVisibiltyType;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// An app window shown only in games: an off-screen browser (no WPF window) whose frames the
    /// overlay draws in the game. It is its own browser control and holds the app's APIs. Its
    /// place and size start from the window's stored settings; its state (normal, minimized,
    /// maximized, hidden, closed) is kept here and reported through WindowStateChanged.
    /// </summary>
    public class InGameWindow : OSRBrowserViewBase, IODKWindow, IIxneviaApiContainer
    {
        private readonly IxneviaApiContainer m_Api;
        private readonly OdkWindowProperties m_Properties = new OdkWindowProperties();
        private eOWWindowState m_State = eOWWindowState.Hidden;
        private eOWWindowState m_StateBeforeMinimize = eOWWindowState.Normal;
        private OdkOSRWindowDragHelper m_DragHelper;
        private bool m_Loaded;

        public InGameWindow(string i_WindowId, Extension i_Extension, WidgetProperties i_WidgetProperties, string i_WindowName)
        {
            WindowID = i_WindowId;
            WindowName = i_WindowName;
            Extension = i_Extension;
            m_Properties.WidgetProperties = i_WidgetProperties;
            m_Properties.InGameOnly = true;
            m_Properties.SettingProperties = ODKWindowFactory.GetOrCreateWidowsPropertiesSettings(i_Extension, i_WindowId);
            m_Api = new IxneviaApiContainer(this, i_Extension);
        }

        public string WindowID { get; private set; }
        public string WindowName { get; set; }
        public Extension Extension { get; set; }
        public string Title { get; set; }
        public WindowProperties WindowProperties => m_Properties;
        public IWebBrowserControl Browser => this;
        public global::Ixnevia.ODK.Common.ODKv2API.WindowType WindowType => global::Ixnevia.ODK.Common.ODKv2API.WindowType.InGame;

        protected override IxneVia.BL.Interfaces.Web.IBrowserViewContainer BrowserViewContainer => this;

        #region App APIs

        public global::Ixnevia.ODK.Common.ODKv2API.IIxneviaAPI IxneviaApi => ((IIxneviaApiContainer)m_Api).IxneviaApi;
        public bool HasInternalApi => m_Api.HasInternalApi;
        public IxneviaInternalApi IxneviaInternal => m_Api.IxneviaInternal;
        public bool HasStoreApi => m_Api.HasStoreApi;
        public ODKv2.Store.IxneviaStoreApi IxneviaStoreAPI => m_Api.IxneviaStoreAPI;

        public void InitODK(Extension extension, string url, CreateWindowData windowData)
        {
            m_Api.InitODK(extension, url, windowData);
        }

        public override Dictionary<string, object> GetWebBrowserExtraInfo() => m_Api.GetWebBrowserExtraInfo();

        #endregion

        #region Browser

        protected override CefClient CreateCefClient()
        {
            return new IxneviaExtensionWindowCefClient(WebBrowser, new CefExtensionWindowDelegate(this, Extension, null));
        }

        /// <summary>
        /// A page in a game window opens no popup windows.
        /// </summary>
        protected override IWebBrowser CreatePopupWindow(string url, CefPopupFeatures popupFeatures) => null;

        protected override void OnLocationChanged()
        {
            base.OnLocationChanged();
            LocationChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            WindowSizeChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region State

        public override bool IsVisible => m_State == eOWWindowState.Normal || m_State == eOWWindowState.Maximized;
        public bool IsWindowHidden => !IsVisible;
        public eOWWindowState OWWindowState => m_State;
        public eOWWindowState OWWindowStateSafe => m_State;
        public string OWWindowStateStr => m_State.ToString().ToLower();
        public bool IsMaximized => m_State == eOWWindowState.Maximized;
        public bool IsClosing { get; private set; }
        public bool IsLoadedSafe => m_Loaded;
        public bool IsRestoring => false;
        public bool DisableReportingEvents => false;

        public WindowState WindowState
        {
            get
            {
                switch (m_State)
                {
                    case eOWWindowState.Minimized:
                        return WindowState.Minimized;
                    case eOWWindowState.Maximized:
                        return WindowState.Maximized;
                    default:
                        return WindowState.Normal;
                }
            }
            set
            {
                switch (value)
                {
                    case WindowState.Minimized:
                        MinimizeWindow();
                        break;
                    case WindowState.Maximized:
                        Maximize();
                        break;
                    default:
                        Restore();
                        break;
                }
            }
        }

        /// <summary>
        /// The browser is made the first time the window shows; Loaded is raised then.
        /// </summary>
        public void ShowWindow()
        {
            CreateBrowser();
            setState(m_State == eOWWindowState.Maximized ? eOWWindowState.Maximized : eOWWindowState.Normal);
            if (!m_Loaded)
            {
                m_Loaded = true;
                Loaded?.Invoke(this, new RoutedEventArgs());
            }
        }

        public void HideWindow() => setState(eOWWindowState.Hidden);

        public void CollapseWindow() => setState(eOWWindowState.Hidden);

        public void MinimizeWindow()
        {
            if (m_State == eOWWindowState.Minimized)
                return;

            m_StateBeforeMinimize = m_State == eOWWindowState.Maximized ? eOWWindowState.Maximized : eOWWindowState.Normal;
            setState(eOWWindowState.Minimized);
        }

        /// <summary>
        /// A window minimized from maximized returns to maximized.
        /// </summary>
        public void Restore()
        {
            setState(m_State == eOWWindowState.Minimized ? m_StateBeforeMinimize : eOWWindowState.Normal);
        }

        public void Maximize() => setState(eOWWindowState.Maximized);

        /// <summary>
        /// Raises Closed once, then disposes the browser.
        /// </summary>
        public void CloseWindow()
        {
            if (IsClosing)
                return;

            IsClosing = true;
            setState(eOWWindowState.Closed);
            Closed?.Invoke(this, EventArgs.Empty);
            m_DragHelper?.Dispose();
            m_Api.Dispose();
            Close();
            Closed = null;
        }

        private void setState(eOWWindowState i_State)
        {
            if (m_State == i_State || (m_State == eOWWindowState.Closed && i_State != eOWWindowState.Closed))
                return;

            eOWWindowState prev = m_State;
            m_State = i_State;
            OnVisibilityChanged();
            WindowStateChanged?.Invoke(this, new WindowStateChangedEventArgs(i_State, prev));
        }

        #endregion

        #region Place and size

        public System.Windows.Size WindowSize
        {
            get => ControlSize;
            set => ControlSize = value;
        }

        public System.Drawing.Size MinimumSize { get; set; }
        public double DpiScale => ScaleFactor;
        public bool IsDPIAware => false;
        public System.Windows.Forms.Screen Monitor => GetScreen();

        public bool IsDragging { get; private set; }
        public bool IsInGameDragging { get; set; }
        public bool IsResizing => false;

        /// <summary>
        /// The overlay drags the window in the game; the result goes to onComplete.
        /// </summary>
        public bool DragWindow(Action<DragWindowCompleteArgs> onComplete = null)
        {
            m_DragHelper = m_DragHelper ?? new OdkOSRWindowDragHelper(this);
            return m_DragHelper.DragWindow(onComplete);
        }

        public bool TryStartDragResize(IxneVia.BL.Interfaces.Enums.eWindowDragEdge edge, ODKv2API.ODKRect conntect) => false;

        #endregion

        #region Focus and desktop

        public bool Topmost { get; set; }
        public bool ShouldBeTopmost { get; set; }
        public double Opacity { get; set; } = 1;
        public bool GrabsFocusOnDesktop { get => false; set { } }
        public bool ShowInTaskbar { get => false; set { } }
        public bool IsAltF4Blocked { get; set; }
        public IntPtr HandleSafe => Handle;

        public bool Focus()
        {
            RequestFocus();
            return IsVisible;
        }

        public bool RequestInGameFocus() => Focus();

        public void BringToFront() => ShowWindow();

        public bool ReleaseLastMouseCaptureElement() => false;

        public void SetWindowIcon(Bitmap icon)
        {
        }

        public WindowVisibiltyType IsWindowVisibleToUser() => IsVisible ? WindowVisibiltyType.Full : WindowVisibiltyType.Hidden;

        public void TrackVisibility()
        {
        }

        #endregion

        public event EventHandler WindowSizeChanged;
        public event EventHandler<DPIChangedEventArgs> DPIChanged;
        public event EventHandler LocationChanged;
        public event EventHandler<DragStartedEventArgs> DragStarted;
        public event DragEvent DragCompleted;
        public event ResizeEvent ResizeCompleted;
        public event EventHandler Closed;
        public event EventHandler AltF4Blocked;
        public event RoutedEventHandler Loaded;
        public event EventHandler<WindowStateChangedEventArgs> WindowStateChanged;
        public event EventHandler<MonitorPropertyChangedEventsArgs> MonitorPropertyChanged;
    }
}
