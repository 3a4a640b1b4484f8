/*
 * Turns a tree item into the icon shown beside it in the folder picker tree. The first constructor
 * call loads eight icons from assembly resources into static fields, and later instances reuse
 * those same images. Convert picks drive items by their DriveType, file items by their FileType,
 * and treats every other tree item as a folder. A value that is not a tree item, or any exception,
 * gets the generic file icon, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.Core.UserControls
{
    public class DriveIconConverter : IValueConverter
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        #region privates
        /// <summary>
        /// Shared by all instances. Each field stays null until a constructor loads it, and later
        /// constructors skip fields that are already set.
        /// </summary>
        private static BitmapImage removable;
        private static BitmapImage drive;
        private static BitmapImage netDrive;
        private static BitmapImage cdrom;
        private static BitmapImage ram;
        private static BitmapImage folder;
        private static BitmapImage file;
        private static BitmapImage fileMusic;
        #endregion

        //C'TORS
        public DriveIconConverter()
        {
            if (removable == null)
            {

                removable = CreateImage("pack://application:,,,/IxneVia.Client.Core;component/Resources/Icons/IconFolderPicker_RemovableDrive.ico");
            }
            if (drive == null)
            {

                drive = CreateImage("pack://application:,,,/IxneVia.Client.Core;component/Resources/Icons/IconFolderPicker_Drive.ico");
            }
            if (netDrive == null)
            {

                netDrive = CreateImage("pack://application:,,,/IxneVia.Client.Core;component/Resources/Icons/IconFolderPicker_NetDrive.ico");
            }
            if (cdrom == null)
            {

                cdrom = CreateImage("pack://application:,,,/IxneVia.Client.Core;component/Resources/Icons/IconFolderPicker_CDROM.ico");
            }
            if (ram == null)
            {

                ram = CreateImage("pack://application:,,,/IxneVia.Client.Core;component/Resources/Icons/IconFolderPicker_RamFolder.ico");
            }
            if (folder == null)
            {

                folder = CreateImage("pack://application:,,,/IxneVia.Client.Core;component/Resources/Icons/IconFolderPicker_Folder.ico");
            }
            if (file == null)
            {

                file = CreateImage("pack://application:,,,/IxneVia.Client.Core;component/Resources/Icons/IconFolderPicker_File.ico");
            }
            if (fileMusic == null)
            {

                fileMusic = CreateImage("pack://application:,,,/IxneVia.Client.Core;component/Resources/Icons/IconFolderPicker_Music.ico");
            }
        }

        /// <summary>
        /// UriSource is assigned between BeginInit and EndInit, so the bitmap is built from the
        /// pack URI when EndInit runs.
        /// </summary>
        private BitmapImage CreateImage(string uri)
        {
            BitmapImage Result = new BitmapImage();
            Result.BeginInit();
            // Pack URIs resolve into the IxneVia.Client.Core assembly's resources, so the icons
            // must be compiled in as Resource items.
            Result.UriSource = new Uri(uri);
            Result.EndInit();
            return Result;
        }


        #region IValueConverter Members

        /// <summary>
        /// Convert the object value to an icon image
        /// </summary>
        /// <param name="value">a TreeItem object</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The as cast yields null for null and for any non-TreeItem value, and both cases
                // get the generic file icon.
                TreeItem ti = value as TreeItem;
                if (ti == null)
                {
                    return file;
                }
                // This local named drive hides the static field of the same name, which is why the
                // drive icon is reached below as DriveIconConverter.drive.
                DriveTreeItem drive;
                if (ti is DriveTreeItem)
                {
                    drive = ti as DriveTreeItem;
                    // Fixed, NoRootDirectory and Unknown share the plain drive icon. For example,
                    // a DriveTreeItem whose DriveType is Network returns netDrive.
                    switch (drive.DriveType)
                    {
                        case DriveType.CDRom:
                            return cdrom;
                        case DriveType.Fixed:
                            return DriveIconConverter.drive;
                        case DriveType.Network:
                            return netDrive;
                        case DriveType.NoRootDirectory:
                            return DriveIconConverter.drive;
                        case DriveType.Ram:
                            return ram;
                        case DriveType.Removable:
                            return removable;
                        case DriveType.Unknown:
                            return DriveIconConverter.drive;
                        // Any DriveType value not listed above falls back to the file icon.
                        default:
                            return file;
                    }
                }
                // Drive items never reach this point, because every branch of the switch above
                // returns.
                if (ti.IsFile)
                {
                    switch (ti.FileType)
                    {
                        // unknown and any other FileType share the generic file icon; only music
                        // gets its own icon.
                        case eFileType.unknown:
                        default: return file;
                        case eFileType.music: return fileMusic;
                    }
                }
                // Items that are neither drives nor files are shown as folders.
                return folder;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a failing item shows the file icon and
                // the binding keeps working.
                s_Logger.HandleCatch(ex, "Unable to convert driveItem to bitmap icon");
            }
            return file;
        }

        /// <summary>
        /// Icons can't be mapped back to tree items, so any two-way binding through this converter
        /// throws here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
