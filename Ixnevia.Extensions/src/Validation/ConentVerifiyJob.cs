/*
 * Checks an app's content against expected SHA-256 digests written as lowercase hex. The expected
 * digest comes from ResolveHash: it is used as given when no public key is passed, or read from
 * the HashSignature field of a JWT payload built from the signed string and the key. Strings are
 * trimmed and hashed as UTF-8, and files are read relative to the app's PathOnDisk. The verify
 * methods report failures as eFailureReason values rather than exceptions.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using IxneVia.Client.CommonUtils.JWT;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;

namespace Ixnevia.Extensions.Validation
{
  /// <summary>
  /// Holds one app's ExtensionInfo, whose UID and PathOnDisk feed the file paths and log messages.
  /// </summary>
  internal class ConentVerifiyJob
  {
    private static readonly ILogger _logger = LogHelper.GetLogger();

    private readonly ExtensionInfo _data;

    public ConentVerifiyJob(ExtensionInfo data)
    {
      _data = data;
    }

    /// <summary>
    /// Uses ordinal string equality, so a digest in uppercase hex never matches. A null source
    /// throws inside the try and yields InternalExcption. Task.FromResult wraps a hash already
    /// computed on the calling thread, so the await does not yield.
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
        var computedHash = await Task.FromResult(ComputeSha256Hash(source.Trim()));

        if (computedHash != hash)
        {
          return ContentVerifier.eFailureReason.HashMismatch;
        }
      }
      catch (Exception e)
      {
        _logger.LogErrorEx($"content '{_data.UID}' verification error ('{_data.PathOnDisk}') ", e);
        return ContentVerifier.eFailureReason.InternalExcption;
      }

      return ContentVerifier.eFailureReason.Success;
    }

    public async Task<ContentVerifier.eFailureReason> VerifyFile(string relativePath, string singedhash,
      string publicKey = null)
    {
      return await Task.FromResult(VerifyFileSync(relativePath, singedhash, publicKey));
    }

    /// <summary>
    /// No hashing here: the resolved value is compared directly with signatureHash, so this checks
    /// only that the signed string carries the expected digest.
    /// </summary>
    internal async Task<ContentVerifier.eFailureReason> VerifySignature(string signature, string signatureHash, string publicKey = null)
    {
      string hash = null;
      if (!ResolveHash(signature, publicKey, out hash))
      {
        return ContentVerifier.eFailureReason.SignatureError;
      }

      if (signatureHash != hash)
      {
        return ContentVerifier.eFailureReason.HashMismatch;
      }

      return ContentVerifier.eFailureReason.Success;
    }

    public ContentVerifier.eFailureReason VerifyFileSync(string relativePath, string singedhash,
      string publicKey = null)
    {
      string hash = null;
      if (!ResolveHash(singedhash, publicKey, out hash))
      {
        return ContentVerifier.eFailureReason.SignatureError;
      }
      try
      {
        var data = GetFileData(relativePath);
        // GetFileData returns null for any read failure, including a missing file.
        if (data == null)
        {
          return ContentVerifier.eFailureReason.ReadFileError;
        }

        if (ComputeSha256Hash(data) != hash)
        {
          return ContentVerifier.eFailureReason.HashMismatch;
        }
      }
      catch (Exception e)
      {
        _logger.LogErrorEx($"file '{relativePath}' ['{_data.UID}'] verification error ('{_data.PathOnDisk}') ", e);
        return ContentVerifier.eFailureReason.InternalExcption;
      }
      return ContentVerifier.eFailureReason.Success;
    }

    /// <summary>
    /// Buffer-reusing variant: the caller passes the same buffer across calls, and it grows only
    /// when a file is larger. Only a null buffer after the read gives ReadFileError. If a read
    /// fails while the caller's buffer is non-null, bufferRead stays 0 and the hash of zero bytes
    /// is compared, giving HashMismatch.
    /// </summary>
    public ContentVerifier.eFailureReason VerifyFileSync(string relativePath, string singedhash, ref byte[] buffer, ref long bufferRead,
      string publicKey = null)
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

        // Only the first bufferRead bytes are hashed, so bytes left over from an earlier, larger
        // file do not count.
        if (ComputeSha256Hash(buffer, bufferRead) != hash)
        {
          return ContentVerifier.eFailureReason.HashMismatch;
        }
      }
      catch (Exception e)
      {
        _logger.LogErrorEx($"file '{relativePath}' ['{_data.UID}'] verification error ('{_data.PathOnDisk}') ", e);
        return ContentVerifier.eFailureReason.InternalExcption;
      }

      return ContentVerifier.eFailureReason.Success;
    }

    private byte[] GetFileData(string relativePath)
    {
      try
      {
        var fileData = File.ReadAllBytes(Path.Combine(_data.PathOnDisk, relativePath));
        return fileData;
      }
      catch
      {
        return null;
      }
    }

    private bool GetFileData(string relativePath, ref byte[] buffer, out long bufferRead)
    {
      bufferRead = 0;
      try
      {
        // The bool result says only whether the read threw; VerifyFileSync checks the buffer
        // instead.
        ReadAllBytes(Path.Combine(_data.PathOnDisk, relativePath), ref buffer, out bufferRead);
        return true;
      }
      catch
      {
        return false;
      }
    }

    public static void ReadAllBytes(string fileName, ref byte[] buffer, out long bufferRead)
    {
      using (var f = new FileStream(fileName, FileMode.Open, FileAccess.Read))
      {
        // For example, a 4096-byte buffer and a 1000-byte file keep the buffer and set bufferRead
        // to 1000, while a 5000-byte file replaces it with a new 5000-byte array.
        if (buffer == null || f.Length > buffer.Length)
        {
          buffer = new byte[f.Length];
        }

        f.Read(buffer, 0, (int)f.Length);
        bufferRead = f.Length;
      }
    }

    private static bool ResolveHash(string singedhash, string publicKey, out string hash)
    {
      hash = null;
      try
      {
        // A null or empty key skips the token and treats the string itself as the digest.
        if (!String.IsNullOrEmpty(publicKey))
        {
          var jwtToken = JwtToken.Create(singedhash, publicKey);
          hash = JsonUtils.Deserialize<HashSignatureDTO>(jwtToken.Payload).HashSignature;
        }
        else
        {
          hash = singedhash;
        }

        return true;
      }
      catch (Exception e)
      {
        // Any failure in building the token or deserializing its payload becomes false, which
        // callers report as SignatureError.
        _logger.LogVerboseEx("Resolve content sig error", e);
        return false;
      }
    }

    internal static string ComputeSha256Hash(string rawData)
    {
      return ComputeSha256Hash(Encoding.UTF8.GetBytes(rawData));
    }

    internal static string ComputeSha256Hash(byte[] rawData, long rawDataLength = -1)
    {
      // Create a SHA256 
      using (SHA256 sha256 = SHA256.Create())
      {
        byte[] bytes = null;
        // The value -1 means the whole array is hashed.
        if (rawDataLength == -1)
        {
          bytes = sha256.ComputeHash(rawData);
        }
        else
        {
          bytes = sha256.ComputeHash(rawData, 0, (int)rawDataLength);
        }

        // Convert byte array to a string   
        var builder = new StringBuilder();
        for (int i = 0; i < bytes.Length; i++)
        {
          // The "x2" format gives two lowercase hex digits per byte, so 0x0a becomes "0a" and 32
          // bytes become a 64-character string.
          builder.Append(bytes[i].ToString("x2"));
        }

        return builder.ToString();
      }
    }
  }
}
