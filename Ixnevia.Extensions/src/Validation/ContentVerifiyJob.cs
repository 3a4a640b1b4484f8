/*
 * Checks extension content against expected SHA-256 hashes and reports the outcome as a
 * ContentVerifier.eFailureReason. Each check first passes the supplied value through ResolveHash,
 * which, when a public key is given, reads it as a JWT and takes HashSignature from the payload,
 * and otherwise uses it as-is. The data is then hashed to lowercase hex and compared ordinally; it
 * is either an inline string, a file read from PathOnDisk, or an entry read through the resource
 * provider, which may come from the packed archive. Signature failures, unreadable data and
 * exceptions each map to their own reason.
 */
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils.JWT;
using Ixnevia.Extensions.ResourceProvider;
using IxneVia.Client.CommonUtils;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.Logging;

namespace Ixnevia.Extensions.Validation
{
    internal class ContentVerifiyJob
    {
        private static readonly ILogger _logger = LogHelper.GetLogger(false);
        /// <summary>
        /// Used only by the buffer-reusing VerifyFileSync overload.
        /// </summary>
        private readonly IExtensionResourceProvider _extResourceProvider; 
        private readonly ExtensionInfo _data;
        public ContentVerifiyJob(ExtensionInfo data, IExtensionResourceProvider extResourceProvider)
        {
            _data = data;
            _extResourceProvider = extResourceProvider;
        }

        /// <summary>
        /// Hashes the trimmed UTF-8 text, so surrounding whitespace doesn't change the result;
        /// Task.FromResult means the hash is computed synchronously. A null source throws inside
        /// the try and returns InternalExcption.
        /// </summary>
        public async Task<ContentVerifier.eFailureReason> VerifyContent(string source, string singedhash, string publicKey = null)
        {
            string hash = null;

            if (!ResolveHash(singedhash, publicKey, out hash))
            {
                return ContentVerifier.eFailureReason.SignatureError;
            }

            try
            {
                var calculatedHash = await Task.FromResult(ComputeSha256Hash(source.Trim()));

                if (calculatedHash != hash)
                {
                    return ContentVerifier.eFailureReason.HashMismatch;
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"content '{_data.UID}' verification error ('{_data.PathOnDisk}') ", ex);
                return ContentVerifier.eFailureReason.InternalExcption;
            }

            return ContentVerifier.eFailureReason.Success;
        }

        /// <summary>
        /// Runs VerifyFileSync synchronously and wraps its result in a completed task.
        /// </summary>
        public async Task<ContentVerifier.eFailureReason> VerifyFile(string relativePath, string singedhash, string publicKey = null)
        {
            return await Task.FromResult(VerifyFileSync(relativePath, singedhash, publicKey));
        }

        /// <summary>
        /// Compares signatureHash with the resolved value directly, without hashing anything.
        /// </summary>
        internal async Task<ContentVerifier.eFailureReason> VerifySignature(string signature, string signatureHash, string publicKey = null)
        {
            string calcSig = null;

            if (!ResolveHash(signature, publicKey, out calcSig))
            {
                return ContentVerifier.eFailureReason.SignatureError;
            }

            if (signatureHash != calcSig)
            {
                return ContentVerifier.eFailureReason.HashMismatch;
            }

            return ContentVerifier.eFailureReason.Success;
        }

        /// <summary>
        /// Reads straight from disk, never the archive; a path outside the folder or any read error
        /// gives ReadFileError.
        /// </summary>
        public ContentVerifier.eFailureReason VerifyFileSync(string relativePath, string singedhash, string publicKey = null)
        {
            string hash = null;

            if (!ResolveHash(singedhash, publicKey, out hash))
            {
                return ContentVerifier.eFailureReason.SignatureError;
            }

            try
            {
                var buffer = GetFileData(relativePath);

                if (buffer == null)
                {
                    return ContentVerifier.eFailureReason.ReadFileError;
                }

                // The computed hash is lowercase hex, so an uppercase expected hash reports
                // HashMismatch.
                if (ComputeSha256Hash(buffer) != hash)
                {
                    return ContentVerifier.eFailureReason.HashMismatch;
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"file '{relativePath}' ['{_data.UID}'] verification error ('{_data.PathOnDisk}') ", ex);

                return ContentVerifier.eFailureReason.InternalExcption;
            }

            return ContentVerifier.eFailureReason.Success;
        }

        /// <summary>
        /// Reads through the resource provider into the caller's buffer, which may be reallocated
        /// and can be longer than the data; only bufferRead bytes are hashed. A provider failure is
        /// logged in GetFileData and leaves bufferRead 0, and the check goes on with that count;
        /// only a null buffer gives ReadFileError.
        /// </summary>
        public ContentVerifier.eFailureReason VerifyFileSync(string relativePath, string singedhash, ref byte[] buffer, ref long bufferRead, string publicKey = null)
        {
            string hash = null;

            if (!ResolveHash(singedhash, publicKey, out hash))
            {
                return ContentVerifier.eFailureReason.SignatureError;
            }

            try
            {
                bufferRead = 0;
                GetFileData(relativePath, ref buffer, out bufferRead);

                if (buffer == null)
                {
                    return ContentVerifier.eFailureReason.ReadFileError;
                }

                if (ComputeSha256Hash(buffer, bufferRead) != hash)
                {
                    return ContentVerifier.eFailureReason.HashMismatch;
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"file '{relativePath}' ['{_data.UID}'] verification error ('{_data.PathOnDisk}') ", ex);

                return ContentVerifier.eFailureReason.InternalExcption;
            }

            return ContentVerifier.eFailureReason.Success;
        }

        /// <summary>
        /// Same containment rule as the provider's GetPathOnDisk, but returns null instead of
        /// throwing; File.ReadAllBytes errors also become null.
        /// </summary>
        private byte[] GetFileData(string relativePath)
        {
            try
            {
                var extensionInfo = _data;
                var pathOnDisk = extensionInfo.PathOnDisk;
                var fullPath = Path.GetFullPath(Path.Combine(pathOnDisk, relativePath));
                var basePath = Path.GetFullPath(string.IsNullOrEmpty(pathOnDisk) ? "." : pathOnDisk);
                var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;

                if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                return File.ReadAllBytes(fullPath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns false after logging when the provider throws.
        /// </summary>
        private bool GetFileData(string relativePath, ref byte[] buffer, out long bufferRead)
        {
            bufferRead = 0;

            try
            {
                _extResourceProvider.ReadEntry(relativePath, ref buffer, out bufferRead);

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"file '{relativePath}' ['{_data.UID}'] Error obtaining file entry ('{_data.PathOnDisk}') ", ex);

                return false;
            }
        }

        /// <summary>
        /// Grows the buffer only when the file is larger, then fills the first bufferRead bytes
        /// with one Read call.
        /// </summary>
        public static void ReadAllBytes(string fileName, ref byte[] buffer, out long bufferRead)
        {                      
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                if (buffer == null || fs.Length > buffer.Length)
                {
                    buffer = new byte[fs.Length];
                }

                fs.Read(buffer, 0, (int)fs.Length);
                bufferRead = fs.Length;
            }
        }

        /// <summary>
        /// Any failure creating the token or reading its payload returns false, which callers
        /// report as SignatureError. A null or empty publicKey returns true with hash equal to the
        /// input, even null, which later compares unequal to any computed hash.
        /// </summary>
        private static bool ResolveHash(string singedhash, string publicKey, out string hash)
        {
            hash = null;

            try
            {
                if (!string.IsNullOrEmpty(publicKey))
                {
                    var token = JwtToken.Create(singedhash, publicKey);
                    hash = JsonUtils.Deserialize<HashSignatureDTO>(token.Payload, false, false).HashSignature;
                }
                else
                {
                    hash = singedhash;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogVerboseEx("Resolve content sig error", ex);

                return false;
            }
        }

        internal static string ComputeSha256Hash(string rawData)
        {
            return ComputeSha256Hash(Encoding.UTF8.GetBytes(rawData));
        }

        /// <summary>
        /// A rawDataLength of -1 hashes the whole array; any other value hashes only that many
        /// leading bytes, so reused oversized buffers can be checked. The 32-byte digest becomes 64
        /// lowercase hex characters, two per byte, e.g. byte 10 becomes '0a'.
        /// </summary>
        internal static string ComputeSha256Hash(byte[] rawData, long rawDataLength = -1)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hashBytes = null;

                if (rawDataLength == -1)
                {
                    hashBytes = sha256.ComputeHash(rawData);
                }
                else
                {
                    hashBytes = sha256.ComputeHash(rawData, 0, (int)rawDataLength);
                }

                var builder = new StringBuilder();

                foreach (var b in hashBytes)
                {
                    builder.Append(b.ToString("x2"));
                }

                return builder.ToString();
            }
        }
    }
}
