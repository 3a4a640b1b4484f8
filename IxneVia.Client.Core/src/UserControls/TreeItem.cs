using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace IxneVia.Client.Core.UserControls
{
    /// <summary>
    /// A TreeItem class
    /// </summary>
    public class TreeItem : NotifiableObject
    {
        #region private

        private string name;
        private TreeItem parent;
        private ObservableCollection<TreeItem> childs;
        #endregion

        #region properties
        /// <summary>
        /// Is this item a file or a folder
        /// </summary>
        public bool IsFile
        {
            get;
            set;
        }

        public eFileType FileType
        {
            get;
            set;
        }

        /// <summary>
        /// True if this item was loaded the first time
        /// </summary>
        public bool IsFullyLoaded
        {
            get;
            set;
        }


        /// <summary>
        /// Get or set the Name property
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Get or set the Parent property
        /// </summary>
        public TreeItem Parent
        {
            get { return parent; }
            set
            {
                parent = value;
                NotifyPropertyChanged(() => Parent);
            }
        }

        /// <summary>
        /// Get or set the Childs property
        /// </summary>
        public ObservableCollection<TreeItem> Childs
        {
            get { return childs; }
            set
            {
                childs = value;
                NotifyPropertyChanged(() => Childs);
            }
        }
        #endregion

        #region C'TORS


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">the name of this tree item</param>
        /// <param name="parent">the parent tree item</param>
        public TreeItem(string name, TreeItem parent)
        {
            Name = name;
            IsFullyLoaded = false;
            Parent = parent;
            Childs = new ObservableCollection<TreeItem>();
        }
        #endregion


        /// <summary>
        /// returns the full path of this item in the tree
        /// </summary>
        public string GetFullPath()
        {
            // Walks up to, but not including, the parentless pseudo root. For example, root ->
            // "C:\" -> "Users" gives "C:\Users".
            Stack<string> st = new Stack<string>();
            TreeItem ti;
            for (ti = this; ti.Parent != null; ti = ti.Parent)
            {
                st.Push(ti.Name);
            }
            // Throws InvalidOperationException when called on a parentless item, because the stack
            // is empty.
            string Path = st.Pop();
            while (st.Count > 0)
            {
                // Path.Combine adds a separator only when one is needed, so "C:\" plus "Users"
                // gives "C:\Users".
                Path = System.IO.Path.Combine(Path, st.Pop());
            }
            return Path;
        }
    }

    /// <summary>
    /// Top-level item; its DriveType selects the drive icon.
    /// </summary>
    public class DriveTreeItem : TreeItem
    {
        public DriveType DriveType
        {
            get;
            set;
        }

        public DriveTreeItem(string name, DriveType driveType, TreeItem parent)
            : base(name, parent)
        {
            DriveType = driveType;
        }
    }
}
