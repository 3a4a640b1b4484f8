using System;
using System.Collections.Generic;
using System.IO;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>The MIME types of the file extensions that local pages and media use.</summary>
    public static class MimeTypeMap
    {
        private const string kDefaultMimeType = "application/octet-stream";

        private static readonly Dictionary<string, string> s_Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".htm", "text/html" }, { ".html", "text/html" }, { ".css", "text/css" },
            { ".js", "application/javascript" }, { ".mjs", "application/javascript" }, { ".json", "application/json" },
            { ".map", "application/json" }, { ".xml", "text/xml" }, { ".txt", "text/plain" }, { ".csv", "text/csv" },
            { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" },
            { ".bmp", "image/bmp" }, { ".ico", "image/x-icon" }, { ".svg", "image/svg+xml" }, { ".webp", "image/webp" },
            { ".mp4", "video/mp4" }, { ".webm", "video/webm" }, { ".mkv", "video/x-matroska" }, { ".avi", "video/x-msvideo" },
            { ".mp3", "audio/mpeg" }, { ".wav", "audio/wav" }, { ".ogg", "audio/ogg" }, { ".m4a", "audio/mp4" },
            { ".woff", "font/woff" }, { ".woff2", "font/woff2" }, { ".ttf", "font/ttf" }, { ".otf", "font/otf" },
            { ".eot", "application/vnd.ms-fontobject" }, { ".pdf", "application/pdf" }, { ".zip", "application/zip" },
            { ".wasm", "application/wasm" },
        };

        /// <summary>The extension of a path, with its dot; empty when it has none.</summary>
        public static string GetExtensionFromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            int slash = Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\'));
            int dot = path.LastIndexOf('.');
            return dot > slash ? path.Substring(dot) : string.Empty;
        }

        /// <summary>The MIME type of an extension, with or without its dot.</summary>
        public static string GetMimeType(string extension)
        {
            if (extension == null)
                throw new ArgumentNullException(nameof(extension));

            if (!extension.StartsWith("."))
                extension = "." + extension;

            return s_Types.TryGetValue(extension, out var mimeType) ? mimeType : kDefaultMimeType;
        }
    }
}
