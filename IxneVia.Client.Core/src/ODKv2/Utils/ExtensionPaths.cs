/*
 * Resolves an app's storage folders from its UID and display name and checks the paths it
 * supplies. SpaceToPath maps a storage space to a folder. LocalAppData uses the folder fixed at
 * construction from the UID, while Videos and Pictures are looked up from the display name on each
 * call. GetSpaceRelativePath cuts paths against SpaceToPath's result. HandleInvalidPath tests a
 * combined path against a caller-given root and answers a JS callback with a failure when the path
 * falls outside it.
 */
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace IxneVia.Client.Core.ODKv2.Utils
{
    public class ExtensionPaths
    {
        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        private readonly string _uid;
        private readonly string _displayName;

        private readonly string _appDataPath;
        public string AppDataPath => _appDataPath;

        /// <summary>
        /// With a null or empty UID the app data path stays null.
        /// </summary>
        public ExtensionPaths(string UID, string displayName)
        {
            _uid = UID;
            _displayName = displayName;
            if (!string.IsNullOrEmpty(UID))
            {
                _appDataPath = ExtensionUtils.GetExtensionAppDataFolder(UID);
            }

        }

        /// <summary>
        /// Strips the space root and its separator, e.g. root C:\a and file C:\a\b\c.txt give
        /// b\c.txt; the file must lie under the root.
        /// </summary>
        public string GetSpaceRelativePath(ODKv2API.StorageSpace space, string file)
        {
            var d = new System.IO.DirectoryInfo(SpaceToPath(space));

            // FileInfo and DirectoryInfo both expand to full paths, so relative or dotted inputs
            // are resolved against the current directory before the prefix is cut.
            return new System.IO.FileInfo(file).FullName.Remove(0, d.FullName.Length + 1);
        }

        public string SpaceToPath(ODKv2API.StorageSpace space)
        {
            string path = string.Empty;
            try
            {
                // Any space not listed keeps the empty string, and LocalAppData gives null when
                // the UID was empty.
                switch (space)
                {
                    case ODKv2API.StorageSpace.LocalAppData:
                        path = _appDataPath;
                        break;
                    case ODKv2API.StorageSpace.Videos:
                        path = ExtensionUtils.GetExtensionVideosFolder(_displayName);
                        break;
                    case ODKv2API.StorageSpace.Pictures:
                        path = ExtensionUtils.GetExtensionPicturesFolder(_displayName);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("SpaceToPath: Failed to combine paths", ex);
            }
            return path;
        }
        
        /// <summary>
        /// Returns true and reports "Permission denied" when path resolves outside rootPath; the
        /// separator check stops a sibling such as C:\ab passing for root C:\a, and errors count as
        /// outside.
        /// </summary>
        public bool HandleInvalidPath<T>(string rootPath, string path, ODKv2API.JSFunctionDescriptor<T> callback) where T : ODKv2API.JSFunctionBaseResult, new()
        {
            bool result = false;
            if (string.IsNullOrEmpty(path))
            {
                // An empty path is treated as inside the root, and the callback is not invoked.
                return false;
            }

            try
            {
                // Path.Combine returns path unchanged when it is rooted, so an absolute path is
                // checked on its own against the root.
                string checkPath = System.IO.Path.Combine(rootPath, path);

                DirectoryInfo di = new DirectoryInfo(rootPath);
                // Trimming trailing separators lets a root given as C:\a\ match C:\a and its
                // children alike.
                string rootFullPath = di.FullName.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
                // FullName collapses ".." segments, e.g. root C:\a with path ..\b resolves to
                // C:\b, which fails both tests below.
                string fullPath = new DirectoryInfo(checkPath).FullName.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
                if (!fullPath.Equals(rootFullPath, StringComparison.OrdinalIgnoreCase) &&
                    !fullPath.StartsWith(rootFullPath + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                }
            }
            catch
            {
                result = true;
            }

            // The callback runs only on rejection; an accepted path leaves replying to the caller.
            if (result && callback != null)
            {
                callback.Invoke(new T { Success = false, Error = "Permission denied" });
            }

            return result;
        }
    }
}
