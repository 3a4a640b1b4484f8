using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.IO;

namespace IxneVia.Client.Core.ODKv2.Utils
{
    public class FileParamUtils
    {
        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Extract the file information from input value (relative support for ODK)
        /// </summary>
        /// <param name="file">
        /// Supported formats:
        /// * file system path c:\temp\file.png
        /// * ODK: ixnevia://media/image.png
        /// * CEF : file://localhost/c$/temp/file.png or file:///c:/temp/file.png
        /// </param>
        /// <returns></returns>
        public static FileInfo ExtractFileInfo(string file)
        {
            try
            {
                string physicalPath = null;
                // A null file throws here and is logged, returning null.
                if (file.StartsWith("file://"))
                {
                    var uri = new Uri(file);

                    //we should use chrome's Uri.LocalPath extension method to convert local-file URI to file path,
                    //but using it directly from Uri will reuslt in an error
                    physicalPath = uri.LocalPath;
                }
                else if (file.StartsWith("ixnevia://media/"))
                {
                    physicalPath = IxneviaVideos.GetMediaFilePathFromIxneviaMediaUrl(file, urlEncoded: false);
                }
                else
                {
                    physicalPath = file;
                }
                return new FileInfo(physicalPath);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("", e);
                return null;
            }
        }

        /// <summary>
        /// Relative paths pass through unchanged; absolute ones must use the ixnevia-extension
        /// scheme with this app's UID as host, and yield the URL path.
        /// </summary>
        public static string ExtractRelativePath(string UID, string filePath, out string errorDescription)
        {
            errorDescription = "";

            if (!Uri.TryCreate(filePath, UriKind.RelativeOrAbsolute, out var uri))
            {
                errorDescription = "invalid source file - must be a file residing in this app";
                return null;
            }
            if (!uri.IsAbsoluteUri)
            {
                return uri.OriginalString;
            }
            if (!uri.Scheme.Equals("ixnevia-extension", StringComparison.OrdinalIgnoreCase))
            {
                errorDescription = "invalid source file - invalid url scheme passed";
                return null;
            }

            if (!uri.Host.Equals(UID, StringComparison.OrdinalIgnoreCase))
            {
                errorDescription = "invalid source file - must be a file from within this app";
                return null;
            }

            return uri.AbsolutePath;
        }
    }
}
