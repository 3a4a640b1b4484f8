/*
 * Base for the file and folder entries the dialog lists and shows in its tree. It copies the name,
 * full path and times from a FileSystemInfo, or takes only a name, and leaves the type text and
 * icon to subclasses. IsSelected is a dependency property so the view can bind selection to it.
 */
namespace IxneVia.Client.Core.ViewModels.FileDialog
{
    using IxneVia.Client.Core.Helpers;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;

    public abstract class FileSystemInfoWrapper : DependencyObject
    {
        private static readonly Type s_ThisType = typeof(FileSystemInfoWrapper);

        public DateTime DateCreated { get; private set; }
        public DateTime DateModified { get; private set; }
        public abstract ImageSource Image { get; }
        public string Name { get; private set; }
        public string Path { get; private set; }
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), s_ThisType);
        public bool IsSelected {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        public abstract string TypeText { get; }
        public abstract string MajorTypeText { get; }

        /// <summary>
        /// Leaves Path null and both dates at their defaults, so SelectTreeItemCommand ignores
        /// entries made this way.
        /// </summary>
        public FileSystemInfoWrapper(string name)
        {
            Name = name;
        }

        public FileSystemInfoWrapper(FileSystemInfo fileSystemInfo)
        {
            DateCreated = fileSystemInfo.CreationTime;
            DateModified = fileSystemInfo.LastWriteTime;
            Name = fileSystemInfo.Name;
            Path = fileSystemInfo.FullName;
        }

        /// <summary>
        /// Loads the packaged icon IconFolderPicker_&lt;name&gt;.ico from this assembly's resources
        /// at 16 pixels; for example, GetIcon("File") reads IconFolderPicker_File.ico.
        /// </summary>
        protected static ImageSource GetIcon(string name)
        {
            return FileDialogHelper.GetSpecificIconSize(new Uri($"pack://application:,,,/IxneVia.Client.Core;component/Resources/Icons/IconFolderPicker_{name}.ico"), 16);
        }

    }
}
