namespace IxneVia.Client.Core.ViewModels.FileDialog
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// A folder in the file dialog's list and tree.
    /// </summary>
    public class DirectoryInfoWrapper : FileSystemInfoWrapper
    {
        private static readonly Type s_ThisType = typeof(DirectoryInfoWrapper);

        protected static ImageSource s_FolderImage = GetIcon("Folder");

        public static readonly DependencyProperty IsExpandedInTreeViewProperty = DependencyProperty.Register("IsExpandedInTreeView", typeof(bool), s_ThisType);
        public bool IsExpandedInTreeView {
            get { return (bool)GetValue(IsExpandedInTreeViewProperty); }
            set { SetValue(IsExpandedInTreeViewProperty, value); }
        }

        public DirectoryInfoWrapper(DirectoryInfo directoryInfo) : base(directoryInfo)
        {
        }

        /// <summary>
        /// A tree root without a path of its own (see FileSystemInfoWrapper(string)).
        /// </summary>
        protected DirectoryInfoWrapper(string name) : base(name)
        {
        }

        public override ImageSource Image {
            get { return s_FolderImage; }
        }

        public override string TypeText {
            get { return "File folder"; }
        }

        public override string MajorTypeText {
            get { return "Folder"; }
        }
    }

    /// <summary>
    /// The "Quick access" root of the file dialog's tree.
    /// </summary>
    public class QuickAccessDirectoryInfoWrapper : DirectoryInfoWrapper
    {
        public QuickAccessDirectoryInfoWrapper() : base("Quick access")
        {
        }
    }

    /// <summary>
    /// The "This PC" root of the file dialog's tree.
    /// </summary>
    public class ThisPcDirectoryInfoWrapper : DirectoryInfoWrapper
    {
        public ThisPcDirectoryInfoWrapper() : base("This PC")
        {
        }
    }

    /// <summary>
    /// The "Favorites" root of the file dialog's tree.
    /// </summary>
    public class FavoritesDirectoryInfoWrapper : DirectoryInfoWrapper
    {
        public FavoritesDirectoryInfoWrapper() : base("Favorites")
        {
        }
    }
}
