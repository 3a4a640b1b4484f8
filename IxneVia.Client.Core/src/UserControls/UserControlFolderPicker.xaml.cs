/*
 * Lets the user browse drives, folders and optionally files in a lazily loaded tree, and confirm a
 * choice through ConfirmSelection. Init puts the machine's drives under a pseudo root, each with a
 * placeholder child so it shows an expander. TreeView_Expanded replaces that placeholder with real
 * children when an item first opens. Selecting an item sets SelectedPath, which fills the text box
 * and calls UpdatePathUI. UpdatePathUI, which InitialPath also calls, expands the tree down to a
 * directory from a background thread, and m_IsUpdatingPathUI stops the selections it causes from
 * starting another walk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.Core.UserControls
{
    public partial class UserControlFolderPicker : UserControl, INotifyPropertyChanged
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();


        #region events
        /// <summary>
        /// Raised by Confirm when Enter is pressed in the tree, when Enter is pressed in the text
        /// box and the text names an existing file, or when a file item is double-clicked.
        /// </summary>
        public event EventHandler ConfirmSelection;
        #endregion

        #region const
        /// <summary>
        /// Name of the placeholder child that gives an unloaded folder its expander.
        /// TreeView_Expanded clears it on the first expansion.
        /// </summary>
        private static readonly string EmptyItemName = "Empty";
        #endregion

        #region privates
        /// <summary>
        /// Set to true while UpdatePathUI's background walk runs. onSelectedPathChanged checks it
        /// so that selections made by the walk don't start a second walk.
        /// </summary>
        private bool m_IsUpdatingPathUI;
        private AutoResetEvent waitEvent;
        #endregion

        #region properties
        
        private TreeItem root;
        public TreeItem Root
        {
            get { return root; }
            // Raises PropertyChanged so bindings pick up the tree that Init builds.
            private set
            {
                root = value;
                NotifyPropertyChanged(() => Root);
            }
        }

        private TreeItem selectedItem;
        public TreeItem SelectedItem
        {
            get { return selectedItem; }
            private set
            {
                selectedItem = value;
                NotifyPropertyChanged(() => SelectedItem);
            }
        }

        private string m_SelectedPath;

        public string SelectedPath
        {
            get
            {
                return m_SelectedPath;
            }
            // Returning on an equal value means the text box and tree are synced only when the
            // path actually changes.
            private set
            {
                if (value == m_SelectedPath)
                    return;
                else
                {
                    m_SelectedPath = value;
                    onSelectedPathChanged();
                }
            }
        }

        private string initialPath;
        public string InitialPath
        {
            get { return initialPath; }
            // Expands the tree to this path. A path that is not an existing directory is ignored
            // by UpdatePathUI.
            set
            {
                initialPath = value;
                UpdatePathUI(initialPath);
            }
        }

        /// <summary>
        /// Comma-separated search patterns handed to Directory.GetFiles, such as "*.mp3,*.wma".
        /// When null or empty, only folders are listed.
        /// </summary>
        public string BrowseForFilesExtensions
        {
            get;
            set;
        }

        public bool CheckForAdminRightsAfterSelection
        {
            get;
            set;
        }

        public bool MustChooseFile
        {
            get;
            set;
        }

        #endregion


        #region C'tors
        public UserControlFolderPicker()
        {
            this.InitializeComponent();
            // Init runs after InitializeComponent because it attaches handlers to treeView and
            // selectedPathTextBox.
            Init();
        }
        #endregion

        #region NotifyPropertyChange

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the member name taken from the lambda. A UnaryExpression
        /// body, which comes from a conversion, is unwrapped to reach the member.
        /// </summary>
        public void NotifyPropertyChanged<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property)
        {
            var lambda = (System.Linq.Expressions.LambdaExpression)property;

            System.Linq.Expressions.MemberExpression memberExpression;
            if (lambda.Body is System.Linq.Expressions.UnaryExpression)
            {
                System.Linq.Expressions.UnaryExpression unaryExpression = (System.Linq.Expressions.UnaryExpression)lambda.Body;
                memberExpression = (System.Linq.Expressions.MemberExpression)unaryExpression.Operand;
            }
            else
            {
                memberExpression = (System.Linq.Expressions.MemberExpression)lambda.Body;
            }

            OnPropertyChanged(memberExpression.Member.Name);
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion



        #region helper methods

        /// <summary>
        /// The root is built in the field first and published through Root once every drive has
        /// been added, so a single notification carries the full drive list.
        /// </summary>
        private void Init()
        {
            // create a pseudo root
            root = new TreeItem("root", null);

            // when loading the root for the fist time, add all the drives
            DriveInfo[] realDrives = System.IO.DriveInfo.GetDrives();
            foreach (DriveInfo di in realDrives)
            {
                // Each drive's Name, such as "C:\", becomes the item name. This is what
                // GetFullPath and UpdatePathUI's name match later rely on.
                DriveTreeItem drive = new DriveTreeItem(di.Name, di.DriveType, root);
                // add a loading item so the folder will have an expander
                drive.Childs.Add(new TreeItem(EmptyItemName, drive));

                // add to the root
                root.Childs.Add(drive);
            }

            Root = root;

            // Reset calls Init, so any earlier attachment of these handlers is removed first.
            treeView.KeyDown -= new KeyEventHandler(treeView_KeyDown);
            treeView.KeyDown += new KeyEventHandler(treeView_KeyDown);
            selectedPathTextBox.KeyDown -= new KeyEventHandler(selectedPathTextBox_KeyDown);
            selectedPathTextBox.KeyDown += new KeyEventHandler(selectedPathTextBox_KeyDown);
        }

        #region on key down event
        private void treeView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Confirm();
            }
        }

        #region MouseDown event on TreeViewItem
        /// <summary>
        /// Double-clicking a folder only expands it; only file items confirm.
        /// </summary>
        private void TreeViewItemControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (((sender as Control).DataContext as TreeItem).IsFile)
                Confirm();
        }
        #endregion

        /// <summary>
        /// Enter always sets SelectedPath, which moves the tree when the text is a directory. It
        /// confirms only when the text names an existing file.
        /// </summary>
        private void selectedPathTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                SelectedPath = selectedPathTextBox.Text;
                if (File.Exists(SelectedPath))
                    Confirm();
            }
        }
        #endregion

        #region on selected event
        private void TreeView_Selected(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the TreeViewItem that was actually selected, because the Selected
            // event bubbles up through its ancestors.
            TreeViewItem tvi = e.OriginalSource as TreeViewItem;
            if (tvi != null)
            {
                SelectedItem = tvi.DataContext as TreeItem;
                // Setting SelectedPath mirrors the path into the text box and, outside a walk,
                // calls UpdatePathUI. UpdatePathUI returns early because the selected item already
                // has that path.
                SelectedPath = SelectedItem.GetFullPath();

            }
        }
        #endregion

               
        /// <summary>
        /// Read Folder from the disk.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private void TreeView_Expanded(object sender, RoutedEventArgs routedEventArgs)
        {
            TreeViewItem tvi = routedEventArgs.OriginalSource as TreeViewItem;
            TreeItem folderItem = tvi.DataContext as TreeItem;
            if (folderItem != null)
            {
                // Children are read only on the first expansion; later changes on disk don't show
                // until Reset rebuilds the tree.
                if (folderItem.IsFullyLoaded)
                    return;

                // Removes the placeholder before the real children are added.
                folderItem.Childs.Clear();
                string path = folderItem.GetFullPath();
                DirectoryInfo directory = new DirectoryInfo(path);

                try
                {
                    // add all folders
                    DirectoryInfo[] folders = directory.GetDirectories();
                    foreach (DirectoryInfo di in folders)
                    {
                        TreeItem currentItem = null;
                        // If a subfolder can't be read, its item is still added, but without a
                        // placeholder, so it shows no expander.
                        try
                        {
                            currentItem = new TreeItem(di.Name, folderItem);
                            string fullPath = currentItem.GetFullPath();
                            DirectoryInfo dir = new DirectoryInfo(fullPath);
                            int subfolderCount = dir.GetDirectories().Count();
                            // A subfolder gets a placeholder only when it has subfolders or files
                            // matching the patterns. For example, with "*.mp3", a folder with no
                            // subfolders but one song.mp3 still gets an expander.
                            if (subfolderCount == 0 && (String.IsNullOrEmpty(BrowseForFilesExtensions) || !filesExists(fullPath, BrowseForFilesExtensions)))
                            {
                                currentItem.IsFullyLoaded = true;
                            }
                            else
                            {
                                currentItem.Childs.Add(new TreeItem(EmptyItemName, currentItem));
                            }
                        }
                        catch
                        {
                        }
                        // currentItem is null here only when the TreeItem constructor itself
                        // threw.
                        if (currentItem != null)
                        {
                            folderItem.Childs.Add(currentItem);
                        }
                    }
                    
                    if (!string.IsNullOrEmpty(BrowseForFilesExtensions))
                    {
                        // Each pattern is searched separately in the top directory only, and the
                        // results are collected into one list.
                        string[] filters = BrowseForFilesExtensions.Split(',');
                        ArrayList allFiles = new ArrayList();
                        for (int filterIndex = 0; filterIndex < filters.Length; filterIndex++)
                        {
                            string filter = filters[filterIndex];
                            ArrayList files = getFiles(directory.FullName, filter, SearchOption.TopDirectoryOnly);
                            allFiles.AddRange(files);
                        }

                        foreach (var file in allFiles)
                        {
                            TreeItem currentItem = new TreeItem(Path.GetFileName(file.ToString()), folderItem);
                            currentItem.IsFile = true;
                            string fileFormat = Path.GetExtension(file.ToString());
                            // The comparison is case-sensitive, so a file ending in ".MP3" keeps
                            // the unknown type and shows the generic file icon.
                            if (fileFormat.Equals(".mp3") || fileFormat.Equals(".wma"))
                            {
                                currentItem.FileType = eFileType.music;
                            }
                            currentItem.IsFullyLoaded = true;
                            folderItem.Childs.Add(currentItem);
                        }
                    }
                    
                }
                catch (System.Exception)
                {
                }
                // The folder is marked loaded even when listing failed in the swallowed catch
                // above, so an unreadable folder stays empty and is not retried.
                folderItem.IsFullyLoaded = true;
            }
            else
            {
                throw new Exception();
            }
        }
 
        /// <summary>
        /// Array.Resize makes a longer copy of x, and y is copied in after the old length. For
        /// example, {"a"} and {"b","c"} give {"a","b","c"}.
        /// </summary>
        public static string[] ConcatStringArr(string[] x, string[] y)
        {
            if (x == null)
                throw new ArgumentNullException("x");
            if (y == null)
                throw new ArgumentNullException("y");
            int oldLen = x.Length;

            Array.Resize<string>(ref x, x.Length + y.Length);

            Array.Copy(y, 0, x, oldLen, y.Length);

            return x;
        }

        /// <summary>
        /// Returns the full path of every file in SourceFolder matching each comma-separated
        /// pattern.
        /// </summary>
        public ArrayList getFiles(string SourceFolder, string Filter, System.IO.SearchOption searchOption)
        {
            var values = new ArrayList();
            var filters = Filter.Split(',');
            foreach(var  filter in filters)
                values.AddRange(Directory.GetFiles(SourceFolder, filter, searchOption));
            return values;
        }

        /// <summary>
        /// Stops at the first pattern that matches any file in the folder's top level.
        /// </summary>
        public bool filesExists(string i_SourceFolder, string i_filter)
        {
            bool result = false;
            var filters = i_filter.Split(',');
            foreach (var filter in filters)
                if (Directory.GetFiles(i_SourceFolder, filter, SearchOption.TopDirectoryOnly).Count() > 0) { result = true; break; }
            return result;
        }

        private void UpdatePathUI(string i_Path)
        {
            if (!Directory.Exists(i_Path))
            return;
            var dir = new DirectoryInfo(i_Path);
            if (!dir.Exists)
                return;

            // If the selected item already has this path, the tree is already there, so returning
            // avoids a walk that a tree selection would otherwise trigger.
            if (SelectedItem != null)
            {
                if (SelectedItem.GetFullPath() == i_Path)
                    return;
            }

            m_IsUpdatingPathUI = true;
            // Delegate BeginInvoke runs the walk on a thread-pool thread. Each tree step is
            // marshalled to the UI thread, and only the waiting happens off it.
            new Action(() =>
                           {
                               // The drive is on top of the stack and the target on the bottom;
                               // C:\Music\Rock pops C:\, then Music, then Rock.
                               var stack = TraverseUpToRoot(dir);
                               ItemContainerGenerator containerGenerator = treeView.ItemContainerGenerator;

                               DirectoryInfo currentDir = null;
                               TreeItem dirContainer = Root;
                               waitEvent = new AutoResetEvent(true);

                               while (stack.Count > 0)
                               {
                                   var dis = Dispatcher;
                                   dis.Invoke(new Action(() =>
                                                             {
                                                                 currentDir = stack.Pop();
                                                                 try
                                                                 {
                                                                     // Children are matched by name, ignoring case. Drive
                                                                     // names like "C:\" match the Name of the root
                                                                     // DirectoryInfo.
                                                                     var tempItem = dirContainer.Childs.Where(c => c.Name.Equals(currentDir.Name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                                                                     var testContainer = containerGenerator.ContainerFromItem(tempItem);
                                                                     var tempDirContainer = testContainer as TreeViewItem;
                                                                     dirContainer = tempDirContainer.DataContext as TreeItem;
                                                                     // Expanding raises TreeView_Expanded, which loads
                                                                     // this level's children, and the item's own
                                                                     // generator then builds containers for them.
                                                                     tempDirContainer.IsExpanded = true;
                                                                     tempDirContainer.Focus();
                                                                     containerGenerator = tempDirContainer.ItemContainerGenerator;
                                                                 }
                                                                 catch { }
                                                             }));
                                   // Polls every 25 ms until the next level's containers exist, so
                                   // ContainerFromItem can find the child on the next pass.
                                   while (containerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                                       Thread.Sleep(25);
                               }

                               m_IsUpdatingPathUI = false;
                           }).BeginInvoke(null, null);
        }

        public void Reset()
        {
            Init();
        }

        /// <summary>
        /// Returns null for a null or missing directory. Otherwise it returns a stack with the root
        /// directory on top and the given directory at the bottom.
        /// </summary>
        private Stack<DirectoryInfo> TraverseUpToRoot(DirectoryInfo child)
        {
            if (child == null)
                return null;
            if (!child.Exists)
                return null;

            var result = new Stack<DirectoryInfo>();

            result.Push(child);
            for (DirectoryInfo dir = child.Parent; dir != null; dir = dir.Parent)
                result.Push(dir);
            return result;
        }
        #endregion

        #region on path changed
        /// <summary>
        /// The text box always mirrors SelectedPath, but the tree is walked only when the change
        /// didn't come from a walk already in progress.
        /// </summary>
        private void onSelectedPathChanged()
        {
            selectedPathTextBox.Text = SelectedPath;
            if (!m_IsUpdatingPathUI)
                UpdatePathUI(SelectedPath);
        }
        #endregion

        private void Confirm()
        {
            if (ConfirmSelection != null)
                ConfirmSelection(this, EventArgs.Empty);
        }
    }
}
