/*
 * Helpers for file dialogs and file-system checks: converting filter strings to the pipe format,
 * probing write and read access, fetching shell type names and icons, and normalizing directory
 * paths. The path helpers work together in CleanValidDirectoryPath, which restores the on-disk
 * letter case through GetExactPathName and then tidies drive roots and trailing separators. Most
 * failures are caught, logged and turned into false or null.
 */
using System;
using System.IO;
using System.Linq;

namespace IxneVia.Client.Core.Helpers;

public static class FileDialogHelper
{
    /// <summary>
    /// Unfortunatly WPF Dialogs uses different filters format then WinForm Dialogs
    /// This function tries to convert the old filter format to the new one.
    /// </summary>
    /// <param name="i_Filter"></param>
    /// <returns></returns>
    public static String ConvertExtensionsFilterToNewFormatByHeuristic(String i_Filter)
    {
        if (String.IsNullOrEmpty(i_Filter) || i_Filter == "*.*")
        {
            // if null or no rule set - return default rule
            return "All Files(*.*)|*.*";
        }
        else if (i_Filter.Contains(@"|"))
        {
            // WPF filter 
            return i_Filter;
        }
        else
        {
            // A comma list becomes description|patterns, with the raw text as the description:
            // "*.png,*.jpg" gives "*.png,*.jpg|*.png;*.jpg". Items are not trimmed, so spaces
            // after commas stay in the patterns.
            String l_FilterExtensions = String.Join(";", i_Filter.Split(','));
            String l_FilterDescription = i_Filter;
            return String.Format(@"{0}|{1}", l_FilterDescription, l_FilterExtensions);
        }
    }

    /// <summary>
    /// Probes by really writing: a missing folder is created, then a one-byte file with a random
    /// name is written and deleted. Success counts even when the delete fails, which is only
    /// logged; any exception gives false.
    /// </summary>
    public static bool HasWriteAccessToFolder(string folderPath)
    {
        var result = false;
        try
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            var path = Path.Combine(folderPath, System.Guid.NewGuid().ToString("N"));
            IxneVia.Client.CommonUtils.SharedFramework.FilesHelper.SafeDeleteFile(path, false);
            using (var fs = new System.IO.FileStream(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
            {
                fs.WriteByte(0xff);
            }
            
            if (!IxneVia.Client.CommonUtils.SharedFramework.FilesHelper.SafeDeleteFile(path, false))
            {
                s_Logger.LogWarning($"Fail to delete temp file '{path}'");
            }
            result = true;
        }
        catch (Exception ex)
        {
            s_Logger.LogWarningEx("No write access to folder: " + folderPath, ex);
            result = false;
        }

        return result;
    }

    public static string GetFileTypeDescription(string path)
    {
        try
        {
            IxneVia.Kernel32.SHFILEINFO shfi = new IxneVia.Kernel32.SHFILEINFO();
            // With SHGFI_USEFILEATTRIBUTES the shell answers from the name and the given
            // attributes, so the path need not exist; a zero return means no information and gives
            // null.
            var r = IxneVia.Kernel32.Kernel32Wrapper.SHGetFileInfo(path, 0x80, ref shfi, (uint)System.Runtime.InteropServices.Marshal.SizeOf(shfi), IxneVia.Kernel32.SHGFI.SHGFI_USEFILEATTRIBUTES | IxneVia.Kernel32.SHGFI.SHGFI_TYPENAME);
            if (r != IntPtr.Zero)
            {
                return shfi.szTypeName;
            }
        }
        catch (Exception ex)
        {
            s_Logger.LogErrorEx("Failed to get file type description", ex);
        }

        return null;
    }

    public static System.Drawing.Icon GetFileTypeSmallIcon(string path)
    {
        try
        {
            var shfi = new IxneVia.Kernel32.SHFILEINFO();
            IxneVia.Kernel32.Kernel32Wrapper.SHGetFileInfo(path, 0x80, ref shfi, (uint)System.Runtime.InteropServices.Marshal.SizeOf(shfi), IxneVia.Kernel32.SHGFI.SHGFI_USEFILEATTRIBUTES | IxneVia.Kernel32.SHGFI.SHGFI_SMALLICON | IxneVia.Kernel32.SHGFI.SHGFI_ICON);

            // The icon is cloned so the result outlives DestroyIcon on the shell's handle; the
            // caller owns and disposes it. Any exception gives null.
            var icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(shfi.hIcon).Clone();
            IxneVia.Kernel32.Kernel32Wrapper.DestroyIcon(shfi.hIcon);
            return icon;
        }
        catch (Exception ex)
        {
            s_Logger.LogWarningEx("Failed to get file type small icon", ex);
        }

        return null;
    }

    public static System.Windows.Media.ImageSource GetFileTypeSmallIconImageSource(string path)
    {
        System.Windows.Media.ImageSource icon = null;
        // The using block disposes the System.Drawing icon after conversion; a null icon or a
        // failed conversion gives null.
        using (var iconDrawing = GetFileTypeSmallIcon(path))
        {
            if (iconDrawing != null)
            {
                try
                {
                    icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                        iconDrawing.Handle,
                        System.Windows.Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                }
                catch (Exception ex)
                {
                    s_Logger.LogWarningEx("Failed converting icon to bitmap", ex);
                }
            }
        }
        return icon;
    }

    /// <summary>
    /// True when at least one rule, for any identity and inherited or not, allows Read, and no Deny
    /// rule covering Read names the current user's own SID; Deny rules for groups are not counted.
    /// Missing directories and unreadable ACLs give false through the catch.
    /// </summary>
    public static bool CanReadDirectory(String path)
    {
        try
        {
            bool isAllowed = false;
            bool isDenied = false;

            var security = System.IO.Directory.GetAccessControl(path);
            if (security == null)
            {
                return false;
            }
            var rules = security.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
            if (rules == null)
            {
                return false;
            }
            foreach (System.Security.AccessControl.FileSystemAccessRule rule in rules)
            {
                // A rule counts only if it holds every bit of Read; FullControl does, a rule with
                // only ReadData does not.
                if ((System.Security.AccessControl.FileSystemRights.Read & rule.FileSystemRights) == System.Security.AccessControl.FileSystemRights.Read)
                {
                    if (rule.AccessControlType == System.Security.AccessControl.AccessControlType.Allow)
                    {
                        isAllowed = true;
                    }
                    else if ((rule.AccessControlType == System.Security.AccessControl.AccessControlType.Deny) && (System.Security.Principal.WindowsIdentity.GetCurrent().User.Value.Equals(rule.IdentityReference.Value)))
                    {
                        isDenied = true;
                    }
                }
            }

            return isAllowed && !isDenied;
        }
        catch
        {
            return false;
        }
    }

    public static bool GetIsDirectoryHidden(DirectoryInfo directoryInfo)
    {
        return ((directoryInfo.Attributes & FileAttributes.Hidden) != 0);
    }

    public static System.Windows.Media.ImageSource GetSpecificIconSize(Uri uri, double size)
    {

        var decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(uri, System.Windows.Media.Imaging.BitmapCreateOptions.DelayCreation, System.Windows.Media.Imaging.BitmapCacheOption.Default);
        // An exact width match wins; otherwise the narrowest frame is used, e.g. frames 16, 32 and
        // 48 with size 24 give the 16 frame. A decoder with no frames makes First throw.
        var iconFrame = (from f in decoder.Frames where f.Width == size select f).FirstOrDefault();
        if (iconFrame == null)
        {   // select the smallest size
            iconFrame = (from f in decoder.Frames orderby f.Width ascending select f).First();
        }

        return iconFrame;
    }


    public static bool GetIsPathDriveRoot(string path)
    {
        // "C:\" and "C:" count as roots; "C:\Games" does not, because its root is C:\.
        var rootPath = System.IO.Path.GetPathRoot(path);
        return (rootPath == path || rootPath == (path + @"\"));
    }

    /// <summary>
    /// OS doesnt accept path like "C:" it should be "C:\"
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static string FixPossibleRootDrivePath(string path)
    {
        // Only a bare two-character drive like "d:" is changed, and only when "d:\" exists;
        // anything else is returned unchanged.
        if ((path.Length == 2) && (path[1] == ':'))
        {
            var fixedRootDrivePath = path + "\\";
            if (Directory.Exists(fixedRootDrivePath))
            {
                path = fixedRootDrivePath;
            }
        }

        return path;
    }
    public static String CleanValidDirectoryPath(String path)
    {
        try
        {
            // If the exact-case lookup fails, the path keeps its given spelling and the failure is
            // logged.
            path = GetExactPathName(path);
        }
        catch (Exception ex)
        {
            s_Logger.LogWarningEx("Getting exact file path name failed", ex);
        }
        if (GetIsPathDriveRoot(path))
        {
            // Drive roots are upper-cased and keep their separator; other paths lose one trailing
            // backslash.
            return path.ToUpper();
        }
        else if (path.EndsWith(@"\"))
        {
            path = path.Substring(0, path.Length - 1);
        }

        return path;
    }

    /// <summary>
    /// Walks up to the root recursively, upper-casing the root and taking each level's name from
    /// its parent's listing. So "c:\games" becomes "C:\Games" when the folder is spelled that way
    /// on disk. A level that does not exist makes First throw.
    /// </summary>
    public static string GetExactPathName(string pathName)
    {
        var di = new System.IO.DirectoryInfo(pathName);
        if (di.Parent != null)
        {
            return System.IO.Path.Combine(
                GetExactPathName(di.Parent.FullName),
                di.Parent.GetFileSystemInfos(di.Name).First().Name);
        }
        else
        {
            return di.Name.ToUpper();
        }
    }

    public static string TryGetDirectoryName(string path)
    {
        try
        {
            // Invalid paths give null instead of throwing; Path.GetDirectoryName itself also
            // returns null for a root.
            return Path.GetDirectoryName(path);
        }
        catch
        {
            return null;
        }
    }

    private static readonly IxneVia.Client.CommonUtils.Logging.ILogger
        s_Logger = IxneVia.Client.CommonUtils.Logging.LogHelper.GetLogger(IxneVia.Client.Core.Utils.UIHelper.IsInDesignTime);
}
