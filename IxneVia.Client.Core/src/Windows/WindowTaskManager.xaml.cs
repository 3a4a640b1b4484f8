/*
 * Code-behind for a task manager window that lists IxneviaTaskInfo entries in the Items list and
 * acts on the selected entry. Buttons, a double-click and shortcut keys all go to the same
 * handlers: open the task's log file or folder, open dev tools, focus or close its window, kill
 * its process, or trim memory. Clicking a column header sorts the list's default collection view
 * by that column. A toggle switches this window's own overlay properties to desktop-only or back,
 * and each activation while visible starts the view model.
 */
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.ViewModels;
using Ixnevia.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using IxneVia.Client.BL;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ODKv2;

namespace IxneVia.Client.Core.Windows
{
    public partial class WindowTaskManager
    {
        /// <summary>
        /// Used for the Task column: windows of the same AppId are ordered main window first, and
        /// everything else is ordered by DisplayName.
        /// </summary>
        public class CustomSorter : IComparer
        {
            public int Compare(object x, object y)
            {
                IxneviaTaskInfo info1 = x as IxneviaTaskInfo;
                IxneviaTaskInfo info2 = y as IxneviaTaskInfo;

                // The same reference, including two nulls, compares equal.
                if (info1 == info2)
                    return 0;

                // Sort windows of the same app by is main window
                if (info1.AppId == info2.AppId && info1.IsMainWindow != info2.IsMainWindow)
                {
                    // Example: the main window and a secondary window of one app give -1, so the
                    // main window comes first; two main windows fall through to the name
                    // comparison.
                    if (info1.IsMainWindow)
                        return -1;
                    else
                        return 1;
                }
                else // Sort windows by DisplayName
                    return m_Comparer.Compare(info1.DisplayName, info2.DisplayName);
            }

            /// <summary>
            /// Ignores case under the invariant culture, so "alpha" and "Alpha" compare as equal.
            /// </summary>
            private readonly StringComparer m_Comparer = StringComparer.Create(System.Globalization.CultureInfo.InvariantCulture, true);
        }


        /// <summary>
        /// Kept between header clicks so that a second click on the same column can reverse the
        /// order; the initial column is null and the initial direction is Ascending.
        /// </summary>
        private ListSortDirection m_SortDirection;
        private GridViewColumnHeader m_SortColumn;

        public WindowTaskManager()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            WindowID = "WindowTaskManager";
        }

        private void OnLoaded(object i_Sender, RoutedEventArgs i_RoutedEventArgs)
        {
            // The handler only detaches itself, so it runs once per window.
            Loaded -= OnLoaded;
        }

        private void ButtonLogs_OnClick(object i_Sender, RoutedEventArgs i_E)
        {
            try
            {
                IxneviaTaskInfo selectedTask = Items.SelectedItem as IxneviaTaskInfo;

                if (selectedTask == null)
                    return;

                string logFilePath = selectedTask.LogPath;

                // An existing log file is opened directly; otherwise its folder is opened if the
                // folder exists. An empty or invalid path makes FileInfo throw, which the catch
                // swallows.
                if (File.Exists(logFilePath))
                    Process.Start(logFilePath);
                else
                {
                    DirectoryInfo logDir = new FileInfo(logFilePath).Directory;
                    if (logDir.Exists)
                        Process.Start(logDir.FullName);
                }
            }
            catch (Exception)
            {
                // Ignored
            }
        }

        private void ButtonDevTools_OnClick(object i_Sender, RoutedEventArgs i_E)
        {
            IxneviaTaskInfo selectedTask = Items.SelectedItem as IxneviaTaskInfo;

            if (selectedTask == null)
                return;

            switch (selectedTask.Type)
            {
                case IxneviaTaskInfo.IxneviaTaskType.Extension:
                    {
                        // A running extension is matched by its UID against the task's AppId; if
                        // that extension is not running, nothing opens.
                        ExtensionWebApp extension =
                            AppCenter.Instance.ExtensionManager.GetRunningExtensions()
                                .FirstOrDefault(x => ((IInternalExtensionData) x.ExtensionData).UID == selectedTask.AppId);

                        if (extension == null)
                            return;

                        extension.OpenDevToolsWindow(selectedTask.WindowName, false);
                        return;
                    }

                default:
                    {
                        // Every non-extension task is treated as a browser tab, with WindowId
                        // passed as the tab id.
                        WindowsManager.Instance.BrowserManagerObj.OpenDevToolsByTabId(selectedTask.WindowId);
                        return;
                    }
            }
        }

        private void ButtonFocus_OnClick(object i_Sender, RoutedEventArgs i_E)
        {
            IxneviaTaskInfo selectedTask = Items.SelectedItem as IxneviaTaskInfo;

            if (selectedTask == null)
                return;

            // A task without an ODK window is silently ignored.
            selectedTask?.ODKWindow?.Focus();
        }

        private void ButtonCloseWindow_OnClick(object i_Sender, RoutedEventArgs i_E)
        {
            IxneviaTaskInfo selectedTask = Items.SelectedItem as IxneviaTaskInfo;

            if (selectedTask == null)
                return;

            selectedTask?.ODKWindow?.CloseWindow();
        }

        private void ButtonKillWindow_OnClick(object i_Sender, RoutedEventArgs i_E)
        {
            IxneviaTaskInfo selectedTask = Items.SelectedItem as IxneviaTaskInfo;

            if (selectedTask == null)
                return;

            try
            {
                // Ends the whole process, not just the window. A missing process or a refused kill
                // throws, and the exception is swallowed.
                Process.GetProcessById(selectedTask.ProcessId).Kill();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void ButtonGC_OnClick(object i_Sender, RoutedEventArgs i_E)
        {
            MemoryController.ClearWorkingSet();
            MemoryController.PerformGCCollect(false);
        }

        private void EventSetter_OnHandler(object i_Sender, MouseButtonEventArgs i_E)
        {
            // Only a double-click (ClickCount of 2 or more) focuses. CanFocus is checked on this
            // path only, not on the Return key path.
            if (i_E.ClickCount <= 1)
                return;

            IxneviaTaskInfo selectedTask = Items.SelectedItem as IxneviaTaskInfo;

            if (selectedTask == null)
                return;

            if (!selectedTask.CanFocus)
                return;

            ButtonFocus_OnClick(i_Sender, i_E);
        }

        private void EventSetterKeyDown_OnHandler(object i_Sender, KeyEventArgs i_E)
        {
            // Each key reuses a button handler, and each handler does its own selection check;
            // Delete kills without asking.
            switch (i_E.Key)
            {
                case Key.Delete:
                    ButtonKillWindow_OnClick(i_Sender, i_E);
                    break;

                case Key.Return:
                    ButtonFocus_OnClick(i_Sender, i_E);
                    break;

                case Key.D:
                    ButtonDevTools_OnClick(i_Sender, i_E);
                    break;

                case Key.L:
                    ButtonLogs_OnClick(i_Sender, i_E);
                    break;

                case Key.Escape:
                    Close();
                    break;
            }
        }

        private void ColumnHeader_Click(object i_Sender, RoutedEventArgs i_E)
        {
            // Get the selected column header
            GridViewColumnHeader newSortColumn = i_E.OriginalSource as GridViewColumnHeader;

            if (newSortColumn == null)
                return;

            // If selected the current column
            if (m_SortColumn == newSortColumn)
            {
                // Then change direction
                m_SortDirection = m_SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }
            else
            {
                // Update current column and set new direction
                m_SortColumn = newSortColumn;
                m_SortDirection = ListSortDirection.Ascending;
            }

            // A header with no column, such as the filler header, is already stored as the current
            // column before this return. The next real header click therefore starts at ascending.
            if (m_SortColumn.Column == null)
                return;

            // Get the column header
            string columnHeader = m_SortColumn.Column.Header.ToString();

            // Assumes the ItemsSource's default view is a ListCollectionView; any other view type
            // makes this cast throw.
            ListCollectionView lcvSource = (ListCollectionView)CollectionViewSource.GetDefaultView(Items.ItemsSource);

            if (columnHeader == "Task") // Needs to be sorted by a custom comparer and not by the DisplayMemberBinding value
            {
                // An existing sorter is reused rather than replaced on each click.
                if (lcvSource.CustomSort == null)
                    lcvSource.CustomSort = new CustomSorter();
            }
            else
                lcvSource.CustomSort = null;

            // Sort the items
            lcvSource.SortDescriptions.Clear();
            // The header text is used as the sort property name, so every sortable column's Header
            // must match a IxneviaTaskInfo property name.
            lcvSource.SortDescriptions.Add(new SortDescription(columnHeader, m_SortDirection));
        }

        private void ButtonToggleInjection_OnClick(object i_Sender, RoutedEventArgs i_E)
        {
            ToggleButton toggleButton = i_Sender as ToggleButton;

            if (toggleButton == null)
                return;

            // An unchecked or indeterminate (null) toggle means desktop-only; only a checked
            // toggle turns it off.
            bool shouldSetDesktopOnly = !toggleButton.IsChecked.HasValue || !toggleButton.IsChecked.Value;

            SetShouldBeDesktopOnly(shouldSetDesktopOnly);
        }

        private void SetShouldBeDesktopOnly(bool i_ShouldBeDesktopOnly)
        {
            // The handle is zero until the window's native window exists, and then nothing
            // changes.
            IntPtr hWnd = new WindowInteropHelper(this).Handle;

            if (hWnd == IntPtr.Zero)
                return; // hwnd creation was not called yet

            WidgetProperties windowProperties = LoginSession.Instance.OverlayService.GetWindowProperties(hWnd);

            if (windowProperties == null)
                return;

            // The preference is saved only after the current overlay properties were obtained.
            WindowPropertiesVM.IsAlwaysDesktopOnly = i_ShouldBeDesktopOnly; // Update user preference

            // The properties are changed locally and then written back for the same handle;
            // without the second call the change would not reach the overlay.
            OverlayService.SetWidgetPropertiesDesktopOnly(i_ShouldBeDesktopOnly, ref windowProperties);
            LoginSession.Instance.OverlayService.SetWindowProperties(hWnd, ref windowProperties);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            WindowTaskManagerViewModel vm = DataContext as WindowTaskManagerViewModel;

            if (vm == null)
                return;

            // Activation happens on every focus gain, so Start is called each time the visible
            // window is activated.
            if (Visibility == Visibility.Visible)
                vm.Start();
        }
    }
}
