/*
 * Serves an extension's resource files either from its packed app.opk zip archive or from its
 * folder on disk. When the in-memory OPK feature is on, the constructor opens the archive once,
 * and that instance only decides whether archive reads are possible; each real read opens a fresh
 * ZipFile from the same path. ShouldReadFromMemoryZip picks the source for each path, and both
 * GetEntry and ReadEntry route through it. ZipMemoryStream wraps one entry and owns its ZipFile.
 * Disk paths are resolved against PathOnDisk and rejected when they leave that folder.
 */
using Ionic.Zip;
using IxneVia.Client.CommonUtils;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ixnevia.Extensions
{
    public interface IExtensionResourceProvider : IDisposable
    {
        Stream GetEntry(string relativePath);

        bool ShouldReadFromMemoryZip(string relativePath);

        void ReadEntry(string relativePath, ref byte[] buffer, out long bufferRead);
    }
}

namespace Ixnevia.Extensions.ResourceProvider
{
    public class ExtensionResourceProvider : IExtensionResourceProvider
    {
        /// <summary>
        /// Only these extensions come from the archive; the set's default comparer is
        /// case-sensitive, so 'app.JS' falls back to disk.
        /// </summary>
        public static HashSet<string> kFileExtensionWhitelist =
            new HashSet<string> { ".html", ".json", ".css", ".js", ".woff2", ".txt", ".webp" };

        private readonly Validation.ExtensionInfo _extetionInfo;
        private readonly string _opkPath;
        private ZipFile _zipOPK;

        /// <summary>
        /// opkPath overrides the default cache location built in GetOPKPath.
        /// </summary>
        public ExtensionResourceProvider(IExtensionData extetionData, string opkPath = null)
        {
            _extetionInfo = new Validation.ExtensionInfo
            {
                UID = extetionData.UID,
                PathOnDisk = extetionData.PathOnDisk,
                Unpacked = extetionData.IsUnpacked,
                Version = extetionData.Version,
            };

            _opkPath = opkPath;

            LockZip();
        }

        public ExtensionResourceProvider(Validation.ExtensionInfo extetionInfo, string opkPath = null)
        {
            _extetionInfo = extetionInfo;
            _opkPath = opkPath;

            LockZip();
        }

        /// <summary>
        /// Returns null for a null path or an archive entry that can't be opened; disk errors from
        /// GetPathOnDisk or File.Open propagate.
        /// </summary>
        public Stream GetEntry(string relativePath)
        {
            if (relativePath == null) { return null; }

            if (ShouldReadFromMemoryZip(relativePath))
            {
                return GetStreamResourceFromOpk(relativePath);
            }

            return GetResoureceStreamFromDisk(relativePath);
        }

        /// <summary>
        /// The caller's buffer is reused when large enough and replaced otherwise, so only the
        /// first bufferRead bytes are valid: a 4096-byte buffer and a 1000-byte file keep the array
        /// with bufferRead 1000, while a 5000-byte file yields a new 5000-byte array.
        /// </summary>
        public void ReadEntry(string relativePath, ref byte[] buffer, out long bufferRead)
        {
            if (ShouldReadFromMemoryZip(relativePath))
            {
                ReadBytesFromZip(relativePath, ref buffer, out bufferRead);

                return;
            }

            ReadBytesFromDisk(relativePath, ref buffer, out bufferRead);
        }

        public bool ShouldReadFromMemoryZip(string relativePath)
        {
            if (!Features.kReadOPKFromMemory.Enabled)
            {
                return false;
            }

            if (_zipOPK == null || _zipOPK.Entries.Count == 0)
            {
                return false;
            }

            // Example: 'index.html' in a packed extension comes from the archive; 'logo.png', or
            // any file of an unpacked extension, comes from disk.
            return !_extetionInfo.Unpacked && kFileExtensionWhitelist.Contains(Path.GetExtension(relativePath));
        }

        /// <summary>
        /// Streams already handed out hold their own ZipFile instances, which this doesn't dispose;
        /// exceptions are swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _zipOPK?.Dispose();
                _zipOPK = null;
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, false);
            }
            catch
            { }
        }

        private void LockZip()
        {
            if (!Features.kReadOPKFromMemory.Enabled)
            {
                return;
            }

            try
            {
                // A missing or unreadable archive leaves _zipOPK null, which sends every request
                // to disk.
                _zipOPK = new ZipFile(GetOPKPath());
            }
            catch (Exception)
            {
                _zipOPK?.Dispose();
                _zipOPK = null;
            }
        }

        /// <summary>
        /// Each read gets its own ZipFile, so returned streams share no reader state with each
        /// other or with _zipOPK.
        /// </summary>
        private ZipFile CloneZip()
        {
            return new ZipFile(GetOPKPath());
        }

        private Stream GetResoureceStreamFromDisk(string relativePath)
        {

            return File.Open(GetPathOnDisk(relativePath), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        /// <summary>
        /// The resolved path must start with the folder plus a separator, ignoring case: with
        /// folder C:\ext, '..\other\a.js' resolves to C:\other\a.js and throws
        /// UnauthorizedAccessException. An empty PathOnDisk uses the current directory.
        /// </summary>
        private string GetPathOnDisk(string relativePath)
        {
            var pathOnDisk = _extetionInfo.PathOnDisk;
            var fullPath = Path.GetFullPath(Path.Combine(pathOnDisk, relativePath));
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(pathOnDisk) ? "." : pathOnDisk);
            var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;

            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException($"resource '{relativePath}' is outside the extension folder");
            }

            return fullPath;
        }

        private Stream GetStreamResourceFromOpk(string relativePath)
        {
            if (_zipOPK == null)
            {
                return null;
            }

            // ZipMemoryStream takes ownership of this ZipFile and disposes it on Close; it is
            // disposed here only when the entry can't be opened.
            ZipFile zip = CloneZip();

            try
            {
                return new ZipMemoryStream(zip, relativePath);
            }
            catch
            {
                zip?.Dispose();
            }

            return null;
        }

        private string GetOPKPath()
        {
            // Default layout is <PackagesCacheFolder>/<UID>/<Version>/app.opk.
            return _opkPath ?? Path.Combine(HelperCommonConfiguration.PackagesCacheFolder, _extetionInfo.UID, _extetionInfo.Version.ToString(), "app.opk");
        }

        private void ReadBytesFromZip(string relativePath, ref byte[] buffer, out long bufferRead)
        {
            using (ZipFile zipFile = CloneZip())
            {
                try
                {
                    using (var stream = new ZipMemoryStream(zipFile, relativePath))
                    {
                        // A missing entry throws from the constructor, ending in the catch with
                        // bufferRead 0 and the buffer untouched.
                        bufferRead = stream.Length;

                        if (bufferRead > (buffer?.Length ?? 0))
                        {
                            buffer = new byte[bufferRead];
                        }

                        stream?.Read(buffer, 0, (int)bufferRead);
                        stream?.Dispose();
                    }

                    return;
                }
                catch
                {
                    bufferRead = 0;
                }
            }
        }

        private void ReadBytesFromDisk(string relativePath, ref byte[] buffer, out long bufferRead)
        {
            using (FileStream fs = new FileStream(GetPathOnDisk(relativePath), FileMode.Open, FileAccess.Read))
            {
                if (buffer == null || fs.Length > buffer.Length)
                {
                    buffer = new byte[fs.Length];
                }

                fs.Read(buffer, 0, (int)fs.Length);
                bufferRead = fs.Length;
            }
        }
    }

    /// <summary>
    /// Read view over one archive entry that owns the ZipFile it came from; each Stream member
    /// forwards to the entry's reader.
    /// </summary>
    public class ZipMemoryStream : Stream
    {
        private ZipFile zipFile;
        private readonly ZipEntry entry;
        private readonly Ionic.Crc.CrcCalculatorStream stream;

        public ZipMemoryStream(ZipFile zipFile, string path)
        {
            // Doubled slashes are collapsed first, so 'css//site.css' finds entry 'css/site.css';
            // an absent entry throws.
            entry = zipFile[path?.Replace("//", "/")];

            if (entry == null)
            {
                throw new Exception("missing resource");
            }

            stream = entry.OpenReader();
            this.zipFile = zipFile;
        }

        public override bool CanRead => stream.CanRead;

        public override bool CanSeek => stream.CanSeek;

        public override bool CanWrite => stream.CanWrite;

        public override long Length => stream.Length;

        public override long Position
        {
            get => stream.Position;
            set { stream.Position = value; }
        }

        public override void Flush()
        {
            stream?.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return stream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return stream?.Seek(offset, origin) ?? 0;
        }

        public override void SetLength(long value)
        {
            stream?.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            stream?.Write(buffer, offset, count);
        }

        /// <summary>
        /// Releases both the entry reader and the owning ZipFile, so callers must close or dispose
        /// the stream to free the archive.
        /// </summary>
        public override void Close()
        {
            stream?.Close();
            stream?.Dispose();
            zipFile?.Dispose();
            zipFile = null;
        }
    }
}
