using System;
using System.IO;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework.Hash;

namespace IxneVia.Client.CommonUtils.SharedFramework.Hash
{
    /// <summary>
    /// Verifies a file's SHA-256 hash through our own open via FileStream(FileShare.Read): while
    /// that handle is held, nobody else can open the file for writing, so the bytes can't be
    /// swapped between the check and the use. The hash is computed from that same stream, and
    /// the handle can be kept open by the caller so the file stays locked while it is in use.
    /// </summary>
    public static class LockedFileVerifier
    {
        private static ILogger s_LoggerInternal;

        private static ILogger s_Logger
        {
            get
            {
                // Created on first use; concurrent first calls may each fetch a logger, and the
                // last one assigned wins.
                if (s_LoggerInternal == null)
                {
                    s_LoggerInternal = LogHelper.GetLogger(false);
                }

                return s_LoggerInternal;
            }
        }

        public enum eResult
        {
            Success,
            NoExpectedHash,
            ReadError,
            HashMismatch,
        }

        /// <summary>
        /// Opens the file, hashes it through the lock, checks against the expected hash and
        /// releases the lock again.
        /// </summary>
        public static eResult Verify(string path, string expectedHashHex, out string actualHash, out Exception error)
        {
            FileStream lockedFile = null;
            try
            {
                // The returned result is kept; only the lock is released, so a Success here no
                // longer guarantees the file is unchanged afterwards.
                return TryVerifyAndHold(path, expectedHashHex, out lockedFile, out actualHash, out error);
            }
            finally
            {
                lockedFile?.Dispose();
            }
        }

        /// <summary>
        /// Returns the still-open lock in lockedFile unless opening or hashing the file threw;
        /// the caller must keep it for as long as the file is in use and dispose it.
        /// </summary>
        public static eResult TryVerifyAndHold(string path, string expectedHashHex, out FileStream lockedFile, out string actualHash, out Exception error)
        {
            lockedFile = null;
            actualHash = null;
            error = null;
            // Without an expected hash nothing is opened, so lockedFile stays null and there is
            // nothing to dispose.
            if (string.IsNullOrEmpty(expectedHashHex))
            {
                return eResult.NoExpectedHash;
            }

            try
            {
                // FileShare.Read lets other readers in but refuses any writer while this handle
                // lives; this is what keeps the hashed bytes and the used bytes identical.
                lockedFile = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                actualHash = HashAlgorithmHelper.ComputeHash(HashAlgorithmHelper.HashType.SHA256, lockedFile);
                if (string.IsNullOrEmpty(actualHash))
                {
                    return eResult.ReadError;
                }
            }
            catch (Exception e)
            {
                error = e;
                s_Logger.LogErrorEx($"cannot open '{path}' for verification", e);
                // On failure the handle is closed here and nulled, so callers never receive a
                // stream they did not get a usable hash from.
                lockedFile?.Dispose();
                lockedFile = null;
                return eResult.ReadError;
            }

            // A mismatch still returns the open lock, so the caller must dispose lockedFile on
            // every result except ReadError and NoExpectedHash.
            if (!string.Equals(actualHash, expectedHashHex, StringComparison.OrdinalIgnoreCase))
            {
                return eResult.HashMismatch;
            }

            return eResult.Success;
        }
    }
}
