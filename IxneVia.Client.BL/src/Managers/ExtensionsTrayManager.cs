/*
 * Keeps one ExtensionTray per extension ID and relays each tray's click events, tagged with that
 * tray, to its own subscribers while sending an analytics counter for the click. Callers pass an
 * ExtensionTrayMenu, which is converted into WinForms MenuItems and either builds a new tray or
 * replaces the items of the existing one. The dictionary is guarded by _sync. The lock is
 * reentrant on the same thread, so methods holding it can call each other. When the extension
 * service reports a closed web app, that app's tray is removed and disposed.
 */
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using Ixnevia.Extensions;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IxneVia.Client.BL.Managers
{
    public class ExtensionsTrayManager : IDisposable
    {
        private static CommonUtils.Logging.ILogger _logger = CommonUtils.Logging.LogHelper.GetLogger();

        ///<summary>
        /// IExtensionService to have access to some event of ODK
        ///</summary>
        private readonly IExtensionsService _extensionService;

        /// <summary>
        /// Guards _extensionsTrays for callers on different threads.
        /// </summary>
        object _sync = new object();
        /// <summary>
        /// dictionary with all the extensions trays - key = uid, value = ref to class
        /// </summary>
        private Dictionary<string, ExtensionTray> _extensionsTrays = new Dictionary<string, ExtensionTray>();

        #region events
        public event Action<ExtensionTray> TrayClicked;
        public event Action<ExtensionTray> TrayDoubleClicked;
        public event Action<ExtensionTray, MenuItem> TrayMenuItemClicked;
        #endregion

        /// <summary>
        /// Subscribes to WebAppClosed at construction, so a tray is removed when its app closes.
        /// </summary>
        public ExtensionsTrayManager(IExtensionsService extensionService)
        {
            this._extensionService = extensionService;

            // register to service events
            _extensionService.WebAppClosed += OnWebAppClosed;
        }

        ///<summary>
        /// returns true if an extension has at least one tray.
        ///</summary>
        public bool HasTrayForExtension(string appId)
        {
            lock (_sync)
            {
                return _extensionsTrays.ContainsKey(appId);
            }
        }

        /// <summary>
        /// Adds or modifies an extension tray.
        /// </summary>
        public bool AddOrModifyExtensionTray(string appId, ExtensionTrayMenu trayMenu)
        {
            bool res = false;

            // Holding _sync across both the check and the action keeps another thread from adding
            // or removing the same ID in between.
            lock (_sync)
            {
                // check if it is already exists  
                if (HasTrayForExtension(appId))
                {
                    // trying to modify
                    res = ModifyExtensionTray(appId, trayMenu);
                }
                else
                {
                    // trying to add
                    res = AddExtensionTray(appId, trayMenu);
                }
            }

            return res;
        }

        private bool AddExtensionTray(string appId, ExtensionTrayMenu trayMenu)
        {
            // thread safe
            lock (_sync)
            {
                // Checked again under the lock; an existing entry makes this return false instead
                // of replacing it.
                if (_extensionsTrays.ContainsKey(appId))
                    return false;

                // ExtensionTray should be thread-safe
                var newTray = CreateExtensionTray(appId, trayMenu);

                // A failed ExtensionTray constructor is logged by CreateExtensionTray and reported
                // here as false, with nothing stored.
                if (newTray == null)
                    return false;

                _extensionsTrays.Add(appId, newTray);
                return true;
            }
        }

        public bool RemoveExtensionTray(string appId)
        {
            // make sure we do not remove it while adding
            lock (_sync)
            {
                // Null only after Dispose, which makes every later removal return false.
                if (_extensionsTrays == null) 
                {
                    return false;
                }

                ExtensionTray tray = null;
                _extensionsTrays.TryGetValue(appId, out tray);
                if (tray == null)
                {
                    return false;
                }

                // The entry is removed before the tray is cleared and disposed; both tray calls
                // only queue GUI work, so the icon disappears slightly later.
                _extensionsTrays.Remove(appId);

                tray.ClearContextMenuItems();
                tray.Dispose();
                return true;
            }
        }

        /// <summary>
        /// Takes no lock of its own; when reached through AddOrModifyExtensionTray it runs under
        /// _sync. The old items are cleared and the whole new menu is added, so menu must list
        /// every item that should remain.
        /// </summary>
        public bool ModifyExtensionTray(string appId, ExtensionTrayMenu menu)
        {
            ExtensionTray currentTray = null;
            if (!_extensionsTrays.TryGetValue(appId, out currentTray) || currentTray == null)
                return false;

            // we simply clear the menu items, since most extensions might want to change the icon, clearing simplifies the action.
            currentTray.ClearContextMenuItems();
            PopulateTrayMenu(currentTray, menu.MenuItems);

            return true;
        }
        public bool ModifyExtensionTrayIcon(string appId, string iconPath)
        {
            // make sure we do not remove it while adding
            lock (_sync)
            {
                ExtensionTray tray;
                if (!_extensionsTrays.TryGetValue(appId, out tray) || tray == null)
                {
                    return false;
                }

                tray.ChangeIcon(iconPath);
                return true;
            }
        }

        /// <summary>
        /// Check is the web app is closed , if so - remove the tray
        /// </summary>
        void OnWebAppClosed(object sender, ExtensionWebAppClosedEventArgs e)
        {
            try 
            {
                // When the dictionary is null after Dispose, null == 0 is false, so the call falls
                // through to RemoveExtensionTray, which then returns false.
                if (_extensionsTrays?.Count == 0)
                    return;

                // Exceptions from the removal are logged here, so they do not reach the service
                // that raised the event.
                RemoveExtensionTray(e.UID);
            }catch (Exception ex)
            {
                _logger.LogErrorEx("error while removing extension '" + e.UID + "' tray icon ", ex);
            }
        }
        private ExtensionTray CreateExtensionTray(string appId, ExtensionTrayMenu menu)
        {
            ExtensionTray extTray;
            try
            {
                // The ExtensionTray constructor throws for an unknown ID or a failed icon;
                // returning null tells AddExtensionTray not to store anything.
                extTray = new ExtensionTray(appId);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to create extension tray", ex);
                return null;
            }

            // Events are wired before the menu is filled, so menu item clicks already have a
            // forwarding handler.
            SubscribeToTrayEvents(extTray);

            PopulateTrayMenu(extTray, menu.MenuItems);

            return extTray;
        }

        private MenuItem ConvertToMenuItem(ExtensionTrayMenuItem item)
        {
            if (item == null)
            {
                return null;
            }

            // The item Id goes into Name, which the menu click analytics send as selection_id.
            MenuItem menuItem = new MenuItem ()
            {
                Text = item.Label,
                Enabled = item.Enabled,
                Name = item.Id
            };

            if (item.SubItems != null && item.SubItems.Count > 0)
            {
                // Sub items are converted recursively, so nested menus of any depth become nested
                // MenuItems.
                menuItem.MenuItems.AddRange(ConvertToMenuItems(item.SubItems));
            }

            return menuItem; 
        }

        private MenuItem[] ConvertToMenuItems(List<ExtensionTrayMenuItem> items)
        {
            // Returns null rather than an empty array; AddContextMenuItem treats null as having no
            // sub menu.
            if (items == null || items.Count == 0)
            {
                return null;
            }

            List<MenuItem> menuItems = new List<MenuItem>();
            foreach (ExtensionTrayMenuItem item in items)
            {
                menuItems.Add(ConvertToMenuItem(item));
            }

            return menuItems.ToArray();
        }

        private void PopulateTrayMenu(ExtensionTray extTray, List<ExtensionTrayMenuItem> menuItems)
        {
            menuItems.ForEach(item =>
            {
                // Each top item is passed together with its sub items converted a second time as a
                // separate array; AddContextMenuItem builds the sub menu and its click wiring from
                // that array.
                extTray.AddContextMenuItem(ConvertToMenuItem(item), ConvertToMenuItems(item.SubItems));
            });
        }

        private void SubscribeToTrayEvents(ExtensionTray extTray)
        {
            // Each handler raises the manager's event first and then sends a counter of 1 with the
            // app ID and its channel; an analytics failure is logged and does not affect the
            // forwarded click.
            extTray.TrayClicked += () =>
            {
                TrayClicked?.Invoke(extTray);
                try
                {
                    LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics._TrayMouseClick, 1d,
                        new Dictionary<string, string> { { "app_id", extTray.UID }, { "app_channel", LoginSession.Instance.NewSettingManager.GetExtensionChannel(extTray.UID) } });
                }
                catch (Exception ex)
                {
                    _logger.LogError("Failed to send tray analytic", ex);
                }
            };

            extTray.TrayDoubleClicked += () =>
            {
                TrayDoubleClicked?.Invoke(extTray);
                try
                {
                    LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics._TrayDoubleMouseClick, 1d,
                       new Dictionary<string, string> { { "app_id", extTray.UID }, { "app_channel", LoginSession.Instance.NewSettingManager.GetExtensionChannel(extTray.UID) } });
                }
                catch (Exception ex)
                {

                    _logger.LogError("Failed to send tray analytic", ex);
                }
            };

            // Also sends the clicked item's Name and Text, so the counter identifies which custom
            // entry was chosen.
            extTray.MenuItemClicked += (MenuItem item) =>
            {
                TrayMenuItemClicked?.Invoke(extTray, item);
                try
                {
                    LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics._TrayCustomMenuMouseClick, 1d,
                      new Dictionary<string, string> {
                                { "app_id", extTray.UID },
                                { "app_channel", LoginSession.Instance.NewSettingManager.GetExtensionChannel(extTray.UID) },
                                { "selection_id", item.Name },
                                { "selection_name", item.Text },
                              });
                }
                catch (Exception ex)
                {
                    _logger.LogError("Failed to send tray analytic", ex);
                }
             };
        }

        #region IDisposable Members
        /// <summary>
        /// After this the dictionary is null; RemoveExtensionTray checks for that and returns
        /// false, and OnWebAppClosed falls through to it.
        /// </summary>
        public void Dispose()
        {
            if (_extensionsTrays != null)
            {
                _extensionsTrays.Clear();
            }

            _extensionsTrays = null;
        }
        #endregion
    }
}
