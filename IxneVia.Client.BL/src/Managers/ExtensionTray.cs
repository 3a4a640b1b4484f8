/*
 * Shows one tray icon for an extension and reports clicks on it through three events: a single
 * left click, a double left click and a menu item click. The constructor looks the extension up,
 * builds the NotifyIcon from its display name and icon, wires the click handlers and makes the
 * icon visible. Menu changes, visibility and disposal are queued asynchronously through RunOnGUI,
 * so they take effect later on the GUI thread rather than during the call. The _disposed flag and
 * the null checks let queued menu work skip once Dispose has run.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using IxneVia.Client.BL.ODKAdapters;
using System.Windows.Threading;
using IxneVia.Client.BL.Framework;

namespace IxneVia.Client.BL.Managers
{
    
    ///<summary>
    /// This class represents a tray icon visible when the extension is loaded
    ///</summary>
    public class ExtensionTray : IDisposable
    {
        /// <summary>
        /// Set by the owner class (manager)
        /// </summary>
        public event Action<MenuItem> MenuItemClicked;
        public event Action TrayClicked;
        public event Action TrayDoubleClicked;

        /// <summary>
        /// Set in CreateNotifyIcon and set back to null by Dispose, which is why the queued actions
        /// check it before use.
        /// </summary>
        private NotifyIcon _trayNotify;
        private TrayIconBlurFix _trayIconBlurFix;
        private bool _disposed = false; 

        private static CommonUtils.Logging.ILogger _logger = CommonUtils.Logging.LogHelper.GetLogger();

        public string UID { get; private set; }

        /// <summary>
        /// Throws ArgumentException for an unknown extension ID and a plain Exception when the icon
        /// cannot be built, so no instance exists without a created icon.
        /// </summary>
        public ExtensionTray(string extensionId)
        {
            ExtensionData extensionData = LoginSession.Instance.ExtensionDataManager.GetExtension(extensionId);
            if (extensionData == null)
            {
                _logger.LogError("Cannot create a tray icon for extension " + extensionId,
                    ", invalid UID provided");
                throw new ArgumentException("Invalid Extension ID");
            }

            UID = extensionId;

            if (!CreateNotifyIcon(extensionData))
                throw new Exception("Icon creation failed");

            ChangeVisibility(true);
        }

        // Add functionality to context menu
        public void AddContextMenuItem(MenuItem menuItem, MenuItem[] subItems = null)
        {
            // The menu change runs on the GUI thread later; the caller returns before the item is
            // in the menu.
            RunOnGUI.RunGUIAsyncWithError(new Action(() =>
            {
                if (_disposed || _trayNotify == null)
                {
                    return;
                }

                // The context menu is created lazily when the first item is added.
                if (_trayNotify.ContextMenu == null)
                {
                    _trayNotify.ContextMenu = new ContextMenu();
                }

                menuItem.Click += (sender, e) =>
                {
                    if (MenuItemClicked != null)
                        MenuItemClicked(sender as MenuItem);
                };

                // With sub items, only menuItem.Text is used to build a new parent entry, so the
                // Click handler attached above reaches MenuItemClicked only in the else branch; in
                // this branch clicks are reported through the sub items registered next.
                if (subItems != null && subItems.Count() > 0)
                {
                    RegisterToSubItemClick(subItems);
                    _trayNotify.ContextMenu.MenuItems.Add(menuItem.Text, subItems);
                }
                else
                {
                    _trayNotify.ContextMenu.MenuItems.Add(menuItem);
                }
            }), DispatcherPriority.Normal, false);
        }

        /// <summary>
        /// Runs on the calling thread, unlike the menu methods; any failure, including a call after
        /// Dispose has cleared _trayNotify, is logged and swallowed.
        /// </summary>
        public void ChangeIcon(string iconPath)
        {
            try
            {
                _trayNotify.Icon = Icon.ExtractAssociatedIcon(iconPath);
                // Keeps the blur fix holding the same icon as the NotifyIcon.
                _trayIconBlurFix.Icon = _trayNotify.Icon;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to change tray icon", ex);
            }
        }

        /// <summary>
        /// Walks the whole sub item tree recursively, so a click on an item at any depth raises
        /// MenuItemClicked with that item.
        /// </summary>
        private void RegisterToSubItemClick(MenuItem[] subItems)
        {
            foreach (var item in subItems)
            {
                item.Click += (sender, e) =>
                {
                    if (MenuItemClicked != null)
                        MenuItemClicked(sender as MenuItem);
                };

                if (item.MenuItems.Count > 0)
                {
                    // The nested MenuItemCollection is copied into an array so the same recursive
                    // method can handle it.
                    System.Collections.Generic.List<MenuItem> menusList = new System.Collections.Generic.List<MenuItem>(item.MenuItems.Count);
                    foreach (MenuItem menuItem in item.MenuItems)
                    {
                        menusList.Add(menuItem);
                    }

                    RegisterToSubItemClick(menusList.ToArray());
                }
            }
        }
        
        public void ClearContextMenuItems()
        {
            RunOnGUI.RunGUIAsyncWithError(new Action(() =>
            {
                try
                {
                    if (_trayNotify != null && _trayNotify.ContextMenu != null)
                    {
                        _trayNotify.ContextMenu.MenuItems?.Clear();
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogErrorEx("error while clearing '" + UID + "' tray items ", ex);
                }
            }), DispatcherPriority.Normal, false);
        }

        private void ChangeVisibility(bool visible)
        {
            if (_trayNotify == null)
                return;

            // The reference is captured before queuing because Dispose calls this method and then
            // sets _trayNotify to null; the queued action can still reach the icon to hide it.
            var trayNotifyRef = _trayNotify;
            RunOnGUI.RunGUIAsync(new Action(() => 
            {
                try
                {
                    if (trayNotifyRef != null)
                    {
                        trayNotifyRef.Visible = visible;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogErrorEx("Failed to show extension tray icon for " + this.UID, ex);
                }
            }), DispatcherPriority.Normal, false);
        }

        private bool CreateNotifyIcon(ExtensionData ext)
        {
            try
            {
                _trayNotify = new NotifyIcon
                {
                    Text = ext.DisplayName,
                };
                var icon = ext.Metadata.TrayIcon ?? ext.Metadata.LauncherIcon; //Set the TrayIcon if exists, or use the LauncherIcon as fallback
                // The two path parts of the chosen icon are joined with Path.Combine and the
                // file's associated icon is extracted; a failure here makes the constructor throw.
                _trayNotify.Icon = Icon.ExtractAssociatedIcon(Path.Combine(icon.A, icon.B));

                _trayIconBlurFix = new TrayIconBlurFix(_trayNotify, _trayNotify.Icon);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to create tray icon", ex);
                return false;
            }

            // Click handlers are wired only after the icon exists, since a failed creation returns
            // before reaching this line.
            RegisterToTrayClicks();
            return true;
        }

        private void RegisterToTrayClicks()
        {
            // Shared by both handlers below: a single left click sets it, and a double click
            // clears it to cancel the pending single-click action.
            bool clicked = false;
            _trayNotify.MouseClick += async (s, e) =>
            {
                // Non-left clicks are ignored, and a click that arrives while one is pending does
                // not start a second wait.
                if (clicked || e.Button != MouseButtons.Left)
                {
                    return;
                }

                clicked = true;
                
                // this is a way to make a short delay (the double click time) until left click is actually invoked
                // we do this because we want 2 different actions for the single/double click
                await Task.Delay(SystemInformation.DoubleClickTime);
                // Example: with a double-click time of 500 ms, a second click inside that window
                // raises MouseDoubleClick, which clears the flag, so this returns and only
                // TrayDoubleClicked fires; otherwise TrayClicked fires after the 500 ms wait.
                if (!clicked)
                {
                    // it is possible that right after this await (which means double click) another thread will invoke a double click, but that's not a real problem. it will only cause the double click action invoke.
                    return;
                }

                clicked = false;

                if (TrayClicked != null)
                    TrayClicked();
            };

            _trayNotify.MouseDoubleClick += (object s, MouseEventArgs e) =>
            {
                if (e.Button != MouseButtons.Left)
                {
                    return;
                }

                clicked = false;
                if (TrayDoubleClicked != null)
                    TrayDoubleClicked();
            };
        }
        public void Dispose()
        {
            // Queued on the GUI thread, so menu actions queued earlier still run first; setting
            // _disposed makes AddContextMenuItem actions queued after this return without touching
            // the icon.
            RunOnGUI.RunGUIAsyncWithError(new Action(() =>
            {
                _disposed = true;
                MenuItemClicked = null;
                TrayClicked = null;
                TrayDoubleClicked = null;
                _trayIconBlurFix?.Dispose();
                // Queues a further action that hides the icon; it runs after this one has nulled
                // the fields, using the reference captured inside ChangeVisibility.
                ChangeVisibility(false);
                _trayIconBlurFix = null;
                _trayNotify = null;
            }), DispatcherPriority.Normal, false);
        }
    }
}
