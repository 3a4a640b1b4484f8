/*
 * Drives a WPF file-and-folder picker. Initialize sets the mode, the filters and the start folder.
 * Moves between folders go through NavigateToPath, or through the back and forward commands, into
 * SetCurrentParentDirectory. Assigning CurrentParentDirectory fires a property callback that
 * reloads m_CurrentFileSystemObjects, which the view reads through a CollectionViewSource filtered
 * by DialogMode and SelectedFileFilterDescriptor. Typed names are resolved by
 * ApplyDirectoryFromFileName, which may navigate and rewrite CurrentFileName before a path is
 * built. Confirm checks the paths, passes them to the ok callback and closes the host window, and
 * m_WasAnyActionTaken stops a later window close from also reporting a cancel.
 */
namespace IxneVia.Client.Core.ViewModels.FileDialog
{
    using IxneVia.Client.CommonUtils.Logging;
    using IxneVia.Client.CommonUtils.SharedFramework;
    using IxneVia.Client.Core.Commands;
    using IxneVia.Client.Core.Helpers;
    using IxneVia.Client.Core.Utils;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// Derives from DependencyObject so its bindable state can be dependency properties with change
    /// callbacks; like any DependencyObject it belongs to the thread that created it.
    /// </summary>
    public class FileDialogViewModel : DependencyObject
    {
        private static readonly Type s_ThisType = typeof(FileDialogViewModel);
        private static readonly ILogger s_Logger = LogHelper.GetLogger(UIHelper.IsInDesignTime);

        /// <summary>
        /// Set from the list's current item; its callback copies that item's name into
        /// CurrentFileName when the item's kind fits DialogMode.
        /// </summary>
        public static readonly DependencyProperty SelectedFileSystemObjectProperty = DependencyProperty.Register("SelectedFileSystemObject", typeof(FileSystemInfoWrapper), s_ThisType, new PropertyMetadata(SelectedFileSystemObjectChangedCallback));
        public FileSystemInfoWrapper SelectedFileSystemObject
        {
            get { return (FileSystemInfoWrapper)GetValue(SelectedFileSystemObjectProperty); }
            set { SetValue(SelectedFileSystemObjectProperty, value); }
        }

        private static void SelectedFileSystemObjectChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FileDialogViewModel viewModel = (FileDialogViewModel)d;
            viewModel.OnSelectedFileSystemObjectChanged();
        }
        /// <summary>
        /// Names of all items selected in the list, rebuilt by OnSelectedFileSystemObjectsChanged
        /// and read by ApplyAndConfirmMultiple in multi-select File mode.
        /// </summary>
        public static readonly DependencyProperty CurrentFileNamesProperty = DependencyProperty.Register("CurrentFileNames", typeof(List<string>), s_ThisType, new PropertyMetadata(new List<string>()));
        /// <summary>
        /// Expects the event source to be the ListView. It replaces CurrentFileNames with a new
        /// list of the selected names, folders included, rather than editing the old list. A source
        /// or item of another type ends in the catch and is only logged.
        /// </summary>
        public void OnSelectedFileSystemObjectsChanged(SelectionChangedEventArgs e)
        {
            try
            {
                var list = (((ListView)e.Source).SelectedItems);
                List<string> allSelected = new List<string>();
                foreach (var item in list)
                {
                    FileSystemInfoWrapper fsw = (FileSystemInfoWrapper)item;
                    allSelected.Add(fsw.Name);
                }
                CurrentFileNames = allSelected;
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx("Error handling file system object", ex);
            }
        }
        public List<string> CurrentFileNames
        {
            get { return (List<string>)GetValue(CurrentFileNamesProperty); }
            set { SetValue(CurrentFileNamesProperty, value); }
        }
        /// <summary>
        /// Setting this property reloads the listing through OnCurrentParentDirectoryChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentParentDirectoryProperty = DependencyProperty.Register("CurrentParentDirectory", typeof(DirectoryInfoWrapper), s_ThisType, new PropertyMetadata(CurrentParentDirectoryChangedCallback));
        public DirectoryInfoWrapper CurrentParentDirectory
        {
            get { return (DirectoryInfoWrapper)GetValue(CurrentParentDirectoryProperty); }
            set { SetValue(CurrentParentDirectoryProperty, value); }
        }

        private static void CurrentParentDirectoryChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FileDialogViewModel viewModel = (FileDialogViewModel)d;
            viewModel.OnCurrentParentDirectoryChanged();
        }

        /// <summary>
        /// Text of the path box. It can differ from CurrentParentDirectory.Path, because
        /// SetCurrentParentDirectory writes it before checking that the folder exists, and the user
        /// edits it before NavigateToPathCommand reads it.
        /// </summary>
        public static readonly DependencyProperty CurrentParentDirectoryPathProperty = DependencyProperty.Register("CurrentParentDirectoryPath", typeof(string), s_ThisType);
        public string CurrentParentDirectoryPath
        {
            get { return (string)GetValue(CurrentParentDirectoryPathProperty); }
            set { SetValue(CurrentParentDirectoryPathProperty, value); }
        }
        /// <summary>
        /// Chooses File or Folder behaviour for selection, filtering, confirmation and validation;
        /// Initialize sets it before anything else reads it.
        /// </summary>
        public static readonly DependencyProperty DialogModeProperty = DependencyProperty.Register("DialogMode", typeof(PathSelectionDialogMode), s_ThisType);
        public PathSelectionDialogMode DialogMode
        {
            get { return (PathSelectionDialogMode)GetValue(DialogModeProperty); }
            set { SetValue(DialogModeProperty, value); }
        }

        /// <summary>
        /// Name typed or selected in the name box. In Folder mode an empty value means the folder
        /// being shown, and the box is cleared on each folder change.
        /// </summary>
        public static readonly DependencyProperty CurrentFileNameProperty = DependencyProperty.Register("CurrentFileName", typeof(string), s_ThisType, new PropertyMetadata(string.Empty));
        public string CurrentFileName
        {
            get { return (string)GetValue(CurrentFileNameProperty); }
            set { SetValue(CurrentFileNameProperty, value); }
        }

        /// <summary>
        /// Changing the filter refreshes the view, so every item passes through the filter handler
        /// again.
        /// </summary>
        public static readonly DependencyProperty SelectedFileFilterDescriptorProperty = DependencyProperty.Register("SelectedFileFilterDescriptor", typeof(FileFilterDescriptor), s_ThisType, new PropertyMetadata(SelectedFileFilterDescriptorChangedCallback));
        public FileFilterDescriptor SelectedFileFilterDescriptor
        {
            get { return (FileFilterDescriptor)GetValue(SelectedFileFilterDescriptorProperty); }
            set { SetValue(SelectedFileFilterDescriptorProperty, value); }
        }

        private static void SelectedFileFilterDescriptorChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FileDialogViewModel viewModel = (FileDialogViewModel)d;
            viewModel.OnSelectedFileFilterDescriptorChanged();
        }

        /// <summary>
        /// In File mode only a file copies its name into CurrentFileName, and in Folder mode only a
        /// folder does; selecting the other kind, or null, leaves the typed name as it was.
        /// </summary>
        private void OnSelectedFileSystemObjectChanged()
        {
            switch (DialogMode)
            {
                case PathSelectionDialogMode.File:
                    if (SelectedFileSystemObject is FileInfoWrapper)
                        CurrentFileName = SelectedFileSystemObject.Name;
                    break;
                case PathSelectionDialogMode.Folder:
                    if (SelectedFileSystemObject is DirectoryInfoWrapper)
                        CurrentFileName = (SelectedFileSystemObject).Name;
                    break;
            }
        }

        private void OnSelectedFileFilterDescriptorChanged()
        {
            m_CurrentFileSystemObjectsCollectionViewSource.View.Refresh();
        }

        public ObservableCollection<FileFilterDescriptor> FileFilterDescriptors { get; private set; }
        /// <summary>
        /// The filtered view over m_CurrentFileSystemObjects; the raw collection is not exposed, so
        /// bindings only see items that pass the filter.
        /// </summary>
        public ICollectionView CurrentFileSystemObjects
        {
            get
            {
                return m_CurrentFileSystemObjectsCollectionViewSource.View;
            }
        }

        public ObservableCollection<DirectoryInfoWrapper> RootDirectories { get; private set; }

        private ICommand m_NavigateToPathCommand;
        /// <summary>
        /// Each command is created on first read and cached, so the view always gets the same
        /// instance.
        /// </summary>
        public ICommand NavigateToPathCommand
        {
            get
            {
                if (m_NavigateToPathCommand == null)
                {
                    m_NavigateToPathCommand = new RelayCommand(NavigateToPathExecuted);
                }

                return m_NavigateToPathCommand;
            }
        }

        /// <summary>
        /// Trims the path box text and resolves a relative entry against the current folder, e.g.
        /// 'Public' typed while in C:\Users becomes C:\Users\Public. A missing folder shows the
        /// not-found message. The outer catch shows the same message when building the path or
        /// navigating throws.
        /// </summary>
        private void NavigateToPathExecuted(object i_Param)
        {
            var targetDirectory = CurrentParentDirectoryPath.Trim();
            try
            {
                if (!Path.IsPathRooted(targetDirectory))
                {
                    targetDirectory = Path.Combine(CurrentParentDirectory.Path, targetDirectory);
                }

                if (Directory.Exists(targetDirectory))
                {
                    NavigateToPath(targetDirectory);
                }
                else
                {
                    try
                    {
                        WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowMessage_PathNotFound(targetDirectory);
                    }
                    catch (Exception e)
                    {
                        s_Logger.LogWarningEx("Path navigation error: " + targetDirectory, e);
                    }
                }
            }
            catch
            {
                WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowMessage_PathNotFound(targetDirectory);
            }
        }


        private ICommand m_NavigateToParentDirectoryCommand;
        public ICommand NavigateToParentDirectoryCommand
        {
            get
            {
                if (m_NavigateToParentDirectoryCommand == null)
                {
                    m_NavigateToParentDirectoryCommand = new RelayCommand(NavigateToParentDirectoryExecuted);
                }

                return m_NavigateToParentDirectoryCommand;
            }
        }

        /// <summary>
        /// Directory.GetParent returns null at a root such as C:\, so the command does nothing
        /// there. Errors while reading the parent are logged and likewise leave the folder
        /// unchanged.
        /// </summary>
        private void NavigateToParentDirectoryExecuted(object i_Param)
        {
            string parentPath = null;
            try
            {
                DirectoryInfo parentDirectoryInfo = Directory.GetParent(CurrentParentDirectory.Path);
                if (parentDirectoryInfo != null)
                {
                    parentPath = parentDirectoryInfo.FullName;
                }
            }
            catch (Exception e)
            {
                s_Logger.LogWarningEx("Couldn't navigate to parent directory", e);
            }

            if (parentPath != null)
            {
                NavigateToPath(parentPath);
            }
        }

        private ICommand m_NavigateBackCommand;
        public ICommand NavigateBackCommand
        {
            get
            {
                if (m_NavigateBackCommand == null)
                {
                    m_NavigateBackCommand = new RelayCommand(
                        NavigateBackExecuted,
                        NavigateBackCanExecute);
                }

                return m_NavigateBackCommand;
            }
        }

        /// <summary>
        /// Back is enabled only when there is a history entry before the current index.
        /// </summary>
        private bool NavigateBackCanExecute(object obj)
        {
            return m_ParentPathHistoryCurrentIndex != -1 && m_ParentPathHistoryCurrentIndex > 0;
        }

        /// <summary>
        /// Calls SetCurrentParentDirectory directly rather than NavigateToPath, so the history list
        /// is reused and not rewritten. The index moves only if the folder actually changed, so an
        /// entry whose folder has vanished leaves the index where it was.
        /// </summary>
        private void NavigateBackExecuted(object i_Param)
        {
            if (SetCurrentParentDirectory(m_ParentPathHistory[m_ParentPathHistoryCurrentIndex - 1]))
            {
                m_ParentPathHistoryCurrentIndex--;
            }
        }

        private ICommand m_NavigateForwardCommand;
        public ICommand NavigateForwardCommand
        {
            get
            {
                if (m_NavigateForwardCommand == null)
                {
                    m_NavigateForwardCommand = new RelayCommand(
                        NavigateForwardExecuted,
                        NavigateForwardCanExecute);
                }

                return m_NavigateForwardCommand;
            }
        }

        /// <summary>
        /// Forward is enabled only when there is a history entry after the current index.
        /// </summary>
        private bool NavigateForwardCanExecute(object obj)
        {
            return m_ParentPathHistoryCurrentIndex != -1 && m_ParentPathHistoryCurrentIndex < m_ParentPathHistory.Count - 1;
        }

        /// <summary>
        /// Same reuse of history as back: the index advances only when the move succeeded.
        /// </summary>
        private void NavigateForwardExecuted(object i_Param)
        {
            if (SetCurrentParentDirectory(m_ParentPathHistory[m_ParentPathHistoryCurrentIndex + 1]))
            {
                m_ParentPathHistoryCurrentIndex++;
            }
        }

        private ICommand m_ApplyFileNameCommand;
        public ICommand ApplyFileNameCommand
        {
            get
            {
                if (m_ApplyFileNameCommand == null)
                {
                    m_ApplyFileNameCommand = new RelayCommand(ApplyFileNameExecuted);
                }

                return m_ApplyFileNameCommand;
            }
        }

        /// <summary>
        /// Runs each selected name through the same resolution as a single typed name, by assigning
        /// it to CurrentFileName in turn. A name that is a folder navigates into it and clears
        /// CurrentFileName, so it adds no path; a name that fails shows a message and is skipped.
        /// Confirm is called with whatever remains, and an empty list passes EnsureValidResult
        /// because All over no items is true.
        /// </summary>
        private void ApplyAndConfirmMultiple()
        {
            List<string> finalPaths = new List<string>();
            foreach (var item in CurrentFileNames)
            {
                CurrentFileName = item;
                if (ApplyDirectoryFromFileName() && !string.IsNullOrEmpty(CurrentFileName))
                {
                    string filePath = Path.Combine(CurrentParentDirectory.Path, CurrentFileName.Trim());
                    finalPaths.Add(filePath);
                }
            }
            Confirm(finalPaths);
        }

        /// <summary>
        /// In File mode a successful resolution leaves the current folder holding the file and
        /// CurrentFileName holding the bare name, and the two are combined into the confirmed path.
        /// If the text named a folder, the name is now empty and the dialog only navigates.
        /// </summary>
        private void ApplyFileNameExecuted(object i_Param)
        {
            switch (DialogMode)
            {
                case PathSelectionDialogMode.File:
                    if (m_MultipleSelect)
                    {
                        ApplyAndConfirmMultiple();
                        return;
                    }
                    if (ApplyDirectoryFromFileName() && !string.IsNullOrEmpty(CurrentFileName))
                    {
                        string filePath = Path.Combine(CurrentParentDirectory.Path, CurrentFileName.Trim());
                        Confirm(new List<string>() { filePath });
                    }
                    break;
                case PathSelectionDialogMode.Folder:
                    // An empty name in Folder mode confirms the folder being shown.
                    if (CurrentFileName == string.Empty)
                    {
                        Confirm(new List<string>() { CurrentParentDirectory.Path });
                    }
                    else if (ApplyDirectoryFromFileName() && !string.IsNullOrEmpty(CurrentFileName))
                    {
                        // Reached when the text resolved to an existing parent but its last part
                        // is not a folder, so the named folder is reported missing. Text that
                        // named an existing folder has already entered it and emptied the name, so
                        // it is not confirmed here.
                        string desiredDirectory = Path.Combine(CurrentParentDirectory.Path, CurrentFileName.Trim());
                        WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowMessage_PathNotFound(desiredDirectory);
                    }
                    break;
                default:
                    break;
            }
        }

        private ICommand m_ConfirmCommand = null;
        public ICommand ConfirmCommand
        {
            get
            {
                if (m_ConfirmCommand == null)
                {
                    m_ConfirmCommand = new RelayCommand(ConfirmExecuted);
                }

                return m_ConfirmCommand;
            }
        }

        /// <summary>
        /// In Folder mode the typed name is applied first: an existing folder is entered and the
        /// name cleared, so the following ApplyFileNameCommand sees an empty name and confirms that
        /// folder. Example: in C:\Data with 'Out' typed and C:\Data\Out existing, the result is
        /// C:\Data\Out.
        /// </summary>
        private void ConfirmExecuted(object i_Param)
        {
            switch (DialogMode)
            {
                case PathSelectionDialogMode.File:
                    ApplyFileNameCommand.Execute(null);
                    break;
                case PathSelectionDialogMode.Folder:
                    ApplyDirectoryFromFileName();
                    ApplyFileNameCommand.Execute(null);
                    break;
                default:
                    break;
            }
        }

        private ICommand m_CancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                if (m_CancelCommand == null)
                {
                    m_CancelCommand = new RelayCommand(CancelExecuted);
                }

                return m_CancelCommand;
            }
        }

        /// <summary>
        /// Cancel sets m_WasAnyActionTaken before the window closes, so OnHostWindowClosing does
        /// not run the cancel callback a second time.
        /// </summary>
        private void CancelExecuted(object i_Param)
        {
            Cancel();
            CloseHostWindow();
        }

        private ICommand m_ApplyFileSystemObjectCommand;
        public ICommand ApplyFileSystemObjectCommand
        {
            get
            {
                if (m_ApplyFileSystemObjectCommand == null)
                {
                    m_ApplyFileSystemObjectCommand = new RelayCommand(ApplyFileSystemObjectExecuted);
                }

                return m_ApplyFileSystemObjectCommand;
            }
        }

        /// <summary>
        /// A folder is entered. A file is confirmed at once with its full path, whatever the name
        /// box holds and whether or not multi-select is on.
        /// </summary>
        private void ApplyFileSystemObjectExecuted(object i_Param)
        {
            var fileSystemObject = i_Param as FileSystemInfoWrapper;
            if (fileSystemObject == null)
            {
                s_Logger.LogWarning("ApplyFileSystemObjectCommand executed without a FileSystemInfoWrapper as CommandParameter");
                return;
            }

            if (fileSystemObject is DirectoryInfoWrapper)
            {
                NavigateToPath(fileSystemObject.Path);
            }
            else if (fileSystemObject is FileInfoWrapper)
            {
                Confirm(new List<string>() { fileSystemObject.Path });
            }
        }

        private ICommand m_SelectTreeItemCommand;
        public ICommand SelectTreeItemCommand
        {
            get
            {
                if (m_SelectTreeItemCommand == null)
                {
                    m_SelectTreeItemCommand = new RelayCommand(SelectTreeItemExecuted);
                }

                return m_SelectTreeItemCommand;
            }
        }

        /// <summary>
        /// Tree entries with a null or empty Path are ignored, for example any wrapper made through
        /// the name-only base constructor, which leaves Path null.
        /// </summary>
        private void SelectTreeItemExecuted(object i_Param)
        {
            var treeItem = i_Param as DirectoryInfoWrapper;
            if (treeItem == null)
            {
                s_Logger.LogWarning("SelectTreeItemCommand executed without a DirectoryInfoWrapper as CommandParameter");
                return;
            }

            if (string.IsNullOrEmpty(treeItem.Path))
            {
                return;
            }

            NavigateToPath(treeItem.Path);
        }

        /// <summary>
        /// Builds the collections and the view before any property can change, since the filter
        /// handler and OnSelectedFileFilterDescriptorChanged use
        /// m_CurrentFileSystemObjectsCollectionViewSource. History starts empty with index -1,
        /// meaning no folder has been visited.
        /// </summary>
        public FileDialogViewModel(BaseWindowViewModel hostWindowViewModel)
        {
            m_HostWindowViewModel = hostWindowViewModel;            
            FileFilterDescriptors = new ObservableCollection<FileFilterDescriptor>();
            RootDirectories = new ObservableCollection<DirectoryInfoWrapper>();

            m_CurrentFileSystemObjects = new ObservableCollection<FileSystemInfoWrapper>();            
            m_CurrentFileSystemObjectsCollectionViewSource = new CollectionViewSource()
            {
                Source = m_CurrentFileSystemObjects,
            };
            m_CurrentFileSystemObjectsCollectionViewSource.Filter += m_CurrentFileSystemObjectsCollectionViewSource_Filter;

            m_ParentPathHistoryCurrentIndex = -1;
            m_ParentPathHistory = new List<string>();
        }

        /// <summary>
        /// Decides for each item whether the view shows it. With no filter selected nothing is
        /// shown, and a filter listing '.*' shows every item, folders included. In File mode
        /// folders always pass, and a file passes only when its extension is in the list, compared
        /// case-sensitively, so 'a.TXT' fails a '.txt' filter and files without an extension never
        /// show. In Folder mode only folders pass.
        /// </summary>
        private void m_CurrentFileSystemObjectsCollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            var fileSystemVM = e.Item as FileSystemInfoWrapper;
            if (fileSystemVM == null)
            {
                e.Accepted = false;
                return;
            }

            if (SelectedFileFilterDescriptor == null)
            {
                e.Accepted = false;
                return;
            }

            if (SelectedFileFilterDescriptor.Extensions.Contains(".*"))
            {
                e.Accepted = true;
                return;
            }

            switch (DialogMode)
            {
                case PathSelectionDialogMode.File:
                    if (fileSystemVM is FileInfoWrapper)
                    {
                        string fileExtension = Path.GetExtension(fileSystemVM.Path);
                        if (!string.IsNullOrEmpty(fileExtension))
                        {
                            e.Accepted = SelectedFileFilterDescriptor.Extensions.Contains(fileExtension);
                        }
                        else
                        {
                            e.Accepted = false;
                        }
                    }
                    else
                    {
                        e.Accepted = true;
                    }
                    break;
                case PathSelectionDialogMode.Folder:
                    e.Accepted = fileSystemVM is DirectoryInfoWrapper;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Must run before the dialog is used. DialogMode is set first because filter parsing, the
        /// listing filter and the Folder-mode name clearing all read it. The filter is chosen
        /// before the first navigation, so the first listing is already filtered. A missing or null
        /// initial path falls back to the desktop.
        /// </summary>
        internal void Initialize(string initialPath, Action<List<string>> okCallback, Action cancelCallback, string fileExtensionsFilter, bool checkForAdminRightsOnSelectedFolder, PathSelectionDialogMode dialogMode, bool multipleSelect)
        {
            DialogMode = dialogMode;
            m_MultipleSelect = multipleSelect;
            m_OkCallback = okCallback;
            m_CancelCallback = cancelCallback;
            m_CheckHasWriteAccessOnSelectedFolder = checkForAdminRightsOnSelectedFolder;

            InitRootDirectories();
            InitFileFilterOptions(fileExtensionsFilter);
            FallbackToDesktopIfDirectoryMissing(ref initialPath);
            NavigateToPath(initialPath);
        }

        private static void FallbackToDesktopIfDirectoryMissing(ref string initialPath)
        {
            if (!Directory.Exists(initialPath))
            {
                initialPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
        }

        /// <summary>
        /// Rebuilds the tree roots in a fixed order, QuickAccess, ThisPc and then Favorites
        /// wrappers, each shown expanded.
        /// </summary>
        private void InitRootDirectories()
        {
            RootDirectories.Clear();
            {
                var directoryWrapper = new QuickAccessDirectoryInfoWrapper()
                {
                    IsExpandedInTreeView = true
                };
                RootDirectories.Add(directoryWrapper);
            }
            {
                var directoryWrapper = new ThisPcDirectoryInfoWrapper()
                {
                    IsExpandedInTreeView = true
                };
                RootDirectories.Add(directoryWrapper);
            }
            {
                var directoryWrapper = new FavoritesDirectoryInfoWrapper()
                {
                    IsExpandedInTreeView = true
                };
                RootDirectories.Add(directoryWrapper);
            }
        }

        /// <summary>
        /// Runs whenever CurrentParentDirectory is set. It syncs the path box, then refills the
        /// listing with subfolders before files, so folders come first in the collection. If either
        /// read fails, e.g. because access is denied, the listing is left empty and the failure is
        /// only logged. In Folder mode the name box is cleared, so an empty name confirms the newly
        /// shown folder.
        /// </summary>
        private void OnCurrentParentDirectoryChanged()
        {
            CurrentParentDirectoryPath = CurrentParentDirectory.Path;

            m_CurrentFileSystemObjects.Clear();
            try
            {
                var childrenDirectories = Directory.GetDirectories(CurrentParentDirectory.Path);
                var childrenFiles = Directory.GetFiles(CurrentParentDirectory.Path);

                foreach (var item in childrenDirectories)
                {
                    var directoryInfo = new DirectoryInfo(item);
                    m_CurrentFileSystemObjects.Add(new DirectoryInfoWrapper(directoryInfo));
                }

                foreach (var item in childrenFiles)
                {
                    var fileInfo = new FileInfo(item);
                    m_CurrentFileSystemObjects.Add(new FileInfoWrapper(fileInfo));
                }

                switch (DialogMode)
                {
                    case PathSelectionDialogMode.File:
                        break;
                    case PathSelectionDialogMode.Folder:
                        CurrentFileName = string.Empty;
                        break;
                }
            }
            catch (Exception e)
            {
                s_Logger.LogWarningEx("Couldn't show current directory", e);
                m_CurrentFileSystemObjects.Clear();
            }
        }

        /// <summary>
        /// In File and Folder modes PopulateFileFilterDescriptors leaves at least one entry, so
        /// index 0 exists and becomes the initial filter.
        /// </summary>
        private void InitFileFilterOptions(string fileExtensionsFilter)
        {
            // Only when the files were previously filtered, do we want to transform the old filter to the new one
            if (DialogMode == PathSelectionDialogMode.File)
            {
                fileExtensionsFilter = FileDialogHelper.ConvertExtensionsFilterToNewFormatByHeuristic(fileExtensionsFilter);
            }
            PopulateFileFilterDescriptors(fileExtensionsFilter);
            SelectedFileFilterDescriptor = FileFilterDescriptors[0];
        }

        /// <summary>
        /// Runs when the host window closes. Confirm and Cancel both set m_WasAnyActionTaken, so
        /// only a close without either of them reports a cancel.
        /// </summary>
        internal void OnHostWindowClosing()
        {
            // If the window is closed without any action taken, we should treat it as a cancel action
            if (!m_WasAnyActionTaken)
            {
                Cancel();
            }
        }

        /// <summary>
        /// Set in Initialize; when true, a Folder-mode result must also pass a write-access check
        /// in EnsureValidResult.
        /// </summary>
        private bool m_CheckHasWriteAccessOnSelectedFolder = false;
        private Action<List<string>> m_OkCallback;
        private Action m_CancelCallback;
        private bool m_MultipleSelect;
        private BaseWindowViewModel m_HostWindowViewModel;
        /// <summary>
        /// Set by Confirm and Cancel so that OnHostWindowClosing does not cancel afterwards.
        /// </summary>
        private bool m_WasAnyActionTaken;

        /// <summary>
        /// Normalises the path through FileDialogHelper, cleaning it further only when the folder
        /// exists. A history entry is added only when SetCurrentParentDirectory reports a real
        /// change, so reopening the current folder, or a failed move, leaves history alone.
        /// </summary>
        private void NavigateToPath(string path)
        {
            path = FileDialogHelper.FixPossibleRootDrivePath(path);
            if (Directory.Exists(path))
            {
                path = FileDialogHelper.CleanValidDirectoryPath(path);
            }

            if (SetCurrentParentDirectory(path))
            {
                UpdateHistoryForNewNavigation(path);
            }
        }

        /// <summary>
        /// Drops every entry after the current index before appending, then points at the new end.
        /// Example: history [A, B, C] with index 0 after going back twice; navigating to D removes
        /// 3 - 1 - 0 = 2 entries and leaves [A, D] with index 1.
        /// </summary>
        private void UpdateHistoryForNewNavigation(string path)
        {
            if (m_ParentPathHistoryCurrentIndex != -1)
            {
                // Remove any history that exists till the end
                var lengthToRemove = m_ParentPathHistory.Count - 1 - m_ParentPathHistoryCurrentIndex;
                if (lengthToRemove > 0)
                {
                    m_ParentPathHistory.RemoveRange(m_ParentPathHistoryCurrentIndex + 1, lengthToRemove);
                }
            }
            m_ParentPathHistory.Add(path);
            m_ParentPathHistoryCurrentIndex = m_ParentPathHistory.Count - 1;
        }

        /// <summary>
        /// Returns true only when the shown folder actually changed, and the comparison with the
        /// current path is an exact string match. The path box gets the requested path before the
        /// existence check, so after a failed move it shows the attempted text while the listing
        /// stays on the old folder. Assigning CurrentParentDirectory reloads the listing through
        /// its property callback. Any other failure clears both properties and is logged.
        /// </summary>
        private bool SetCurrentParentDirectory(string path)
        {
            try
            {
                if (CurrentParentDirectory != null && CurrentParentDirectory.Path == path)
                {
                    return false;
                }

                CurrentParentDirectoryPath = path;

                // This check throw an ex for not existing drives in OS like U:\ D:\, so we are wrapping it in try catch
                try
                {
                    if (!Directory.Exists(CurrentParentDirectoryPath))
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }


                var di = new DirectoryInfo(CurrentParentDirectoryPath);
                CurrentParentDirectory = new DirectoryInfoWrapper(di);
                return true;
            }
            catch (Exception e)
            {
                CurrentParentDirectoryPath = null;
                CurrentParentDirectory = null;

                s_Logger.LogErrorEx($"Fail to open at target folder path '{path}'", e);
                return false;
            }
        }

        /// <summary>
        /// Backing list for the listing, refilled in place by OnCurrentParentDirectoryChanged so
        /// the same view keeps showing it.
        /// </summary>
        private ObservableCollection<FileSystemInfoWrapper> m_CurrentFileSystemObjects;
        private CollectionViewSource m_CurrentFileSystemObjectsCollectionViewSource;

        /// <summary>
        /// Tries to navigate to a directory according to the content of the CurrentFileName
        /// </summary>
        /// <returns>Returns whether the operation succeded</returns>
        private bool ApplyDirectoryFromFileName()
        {
            // Empty text leaves this empty, so it resolves to the current folder. That navigation
            // changes nothing, the name is cleared, and true is returned.
            string potentialFullName = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(CurrentFileName))
                {
                    potentialFullName = FilesHelper.SafePath(CurrentFileName.Trim());
                }

                // A relative name is resolved against the current folder; a rooted name is used as
                // it is.
                if (!Path.IsPathRooted(potentialFullName))
                {
                    potentialFullName = Path.Combine(CurrentParentDirectory.Path, potentialFullName);
                }

                // Text that names a folder enters it and empties the name, so callers then see an
                // empty CurrentFileName.
                if (Directory.Exists(potentialFullName))
                {
                    NavigateToPath(potentialFullName);
                    CurrentFileName = string.Empty;
                    return true;
                }

                // Otherwise the directory part from FileDialogHelper.TryGetDirectoryName is tried.
                // If it exists, the dialog moves there and keeps only the last part as the name.
                // Example: 'sub\report.txt' typed in C:\Data, with C:\Data\sub found and existing,
                // leaves the folder at C:\Data\sub and the name 'report.txt', whether or not that
                // file exists.
                var potentialDirectoryName = FileDialogHelper.TryGetDirectoryName(potentialFullName);
                if (Directory.Exists(potentialDirectoryName))
                {
                    NavigateToPath(potentialDirectoryName);
                    CurrentFileName = Path.GetFileName(potentialFullName);
                    return true;
                }

                // Allow the user to re-write the file name, but if the folder doesn't exist, show a popup.
                WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowMessage_PathNotFound(potentialFullName);
                return false;
            }
            catch (Exception e)
            {
                // Any exception from the resolution steps is logged and reported as a not-found
                // path, and false is returned.
                s_Logger.LogWarning("apply directory error: " + potentialFullName, e);
                WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowMessage_PathNotFound(potentialFullName);
            }

            return false;
        }

        /// <summary>
        /// Invalid results keep the dialog open, showing the message EnsureValidResult chose.
        /// Otherwise the ok callback gets the list; an exception from it is only logged, and the
        /// action flag is still set and the window closed.
        /// </summary>
        private void Confirm(List<string> result)
        {
            if (!EnsureValidResult(result))
            {
                return;
            }

            try
            {
                m_OkCallback(result);
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Error in file dialog ok callback", e);
            }

            m_WasAnyActionTaken = true;
            CloseHostWindow();
        }

        private void CloseHostWindow()
        {
            m_HostWindowViewModel.CloseWindowCommand.Execute(null);
        }

        /// <summary>
        /// Stops at the first path that fails, so at most one message appears, and empty entries
        /// fail without any message. File mode needs an existing file. Folder mode needs an
        /// existing folder and, when the write-access option was set in Initialize, write access to
        /// it.
        /// </summary>
        private bool EnsureValidResult(List<string> paths)
        {
            return paths.All(result =>
            {
                if (string.IsNullOrEmpty(result))
                {
                    return false;
                }

                switch (DialogMode)
                {
                    case PathSelectionDialogMode.File:
                        if (!File.Exists(result))
                        {
                            WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowMessage_FileNotFound(result);
                            return false;
                        }
                        break;
                    case PathSelectionDialogMode.Folder:
                        if (!Directory.Exists(result))
                        {
                            WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowMessage_PathNotFound(result);
                            return false;
                        }
                        if (m_CheckHasWriteAccessOnSelectedFolder && !FileDialogHelper.HasWriteAccessToFolder(result))
                        {
                            WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowMessage_UnauthorizedFolderAccessError();
                            return false;
                        }
                        break;
                }
                return true;
            });
        }

        /// <summary>
        /// The cancel callback is optional and its exceptions are logged; the action flag is set
        /// either way.
        /// </summary>
        private void Cancel()
        {
            if (m_CancelCallback != null)
            {
                try
                {
                    m_CancelCallback();
                }
                catch (Exception e)
                {
                    s_Logger.LogErrorEx("Error in file dialog cancel callback", e);
                }
            }
            m_WasAnyActionTaken = true;
        }

        /// <summary>
        /// File mode uses the parsed filter string and falls back to one 'All files' entry with
        /// '.*' when parsing fails; the filter treats '.*' as show-everything. Folder mode uses one
        /// 'Folders' entry whose extension text never equals '.*', so the filter's Folder branch
        /// decides.
        /// </summary>
        private void PopulateFileFilterDescriptors(string fileExtensionsFilter)
        {
            FileFilterDescriptors.Clear();

            IEnumerable<FileFilterDescriptor> descriptors = null;
            switch (DialogMode)
            {
                case PathSelectionDialogMode.File:
                    descriptors = TryCreateFileFilterDescriptorsByString(fileExtensionsFilter);
                    if(descriptors == null)
                    {
                        s_Logger.LogWarning("Failed to parse extensions filter", fileExtensionsFilter);
                        descriptors = new List<FileFilterDescriptor>()
                        {
                                new FileFilterDescriptor("All files", new List<string>() { ".*" })
                        };
                    }
                    break;
                case PathSelectionDialogMode.Folder:
                    descriptors = new List<FileFilterDescriptor>() { new FileFilterDescriptor("Folders", new List<string>() { "Folders" } )};
                    break;
            }
            if (descriptors != null)
            {
                foreach (var item in descriptors)
                {
                    FileFilterDescriptors.Add(item);
                }
            }
        }

        /// <summary>
        /// Expects 'text|patterns' pairs with ';' between patterns. For example, 'Text
        /// files|*.txt;*.log|All files|*.*' gives 'Text files' with ['.txt', '.log'] and 'All
        /// files' with ['.*']. An odd segment count, such as an empty string (one segment), or any
        /// pattern without an extension, returns null so the caller falls back.
        /// </summary>
        private static IEnumerable<FileFilterDescriptor> TryCreateFileFilterDescriptorsByString(string fileExtensionsFilter)
        {
            var split = fileExtensionsFilter.Split('|');
            // When the string is not valid, there are sometimes empty segments, we always want even pairs
            if (split.Length % 2 != 0)
            {
                return null;
            }
            List<FileFilterDescriptor> result = new List<FileFilterDescriptor>(split.Length / 2);
            for (int i = 0; i < split.Length; i+=2)
            {
                var text = split[i];
                var extensions = split[i + 1].Split(';');
                if(!extensions.All(extensionString => Path.HasExtension(extensionString)))
                {
                    return null;
                }
                var extensionsSanitized = extensions.Select(extensionString => Path.GetExtension(extensionString)).ToList();
                result.Add(new FileFilterDescriptor(text, extensionsSanitized));
            }
            return result;
        }

        /// <summary>
        /// This class handles most of the calculation for the history works.
        /// By default, we want to add entry each time we change folders, regardless where it came from.
        /// One caveat is that by using the Back/Forward buttons, we are using the history as it already exists.
        /// In addition, when the user goes back and then browses folders - any history later than the current node is removed.
        /// </summary>
        private List<String> m_ParentPathHistory;
        /// <summary>
        /// -1 means no folder has been visited; otherwise it is the current position in
        /// m_ParentPathHistory that back and forward move from.
        /// </summary>
        private int m_ParentPathHistoryCurrentIndex = -1;
    }
}
