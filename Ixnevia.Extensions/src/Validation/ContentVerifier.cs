/*
 * Checks an extension's files against the signed hash manifest in its
 * _metadata/verified_contents.json. The manifest is loaded once, either in the constructor or on a
 * background task, and each public check first waits for that load and returns the stored load
 * error if it failed. Verify then checks the manifest signature, then its global hash, and on exit
 * asks MemoryController for a garbage collection. VerifyResource checks one file's hash, reading
 * through the resource provider when one was given, and Dispose releases that provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Newtonsoft.Json;

using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;

namespace Ixnevia.Extensions.Validation
{
    public class ContentVerifier : IDisposable
    {
        /// <remarks>These values are written to logs. Don't change their
        /// numeric values, and don't rename them.</remarks>
        public enum eFailureReason
        {
            Success,
            MissingVerifiedContentsFile,
            CorruptedHashes,
            NoHashesForFile,
            SignatureError,
            ReadFileError,
            GlobalHashMismatch,
            HashMismatch,
            InternalExcption,
            /// <summary>
            /// Serves as the not-yet-loaded marker for _contentFileError, so no load outcome ever
            /// has this value.
            /// </summary>
            LastReason,
            /// <summary>
            /// These are aliases: NoFailure has the value of Success and NoSignatureFile that of
            /// MissingVerifiedContentsFile, so each pair compares equal.
            /// </summary>
            NoFailure = Success,
            NoSignatureFile = MissingVerifiedContentsFile
        }

        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Thresholds for CollectGCNow: more than 20 whole MiB read or more than 50 manifest
        /// entries picks MemoryController's short minimum interval; otherwise 30 * 1000 is passed
        /// as the interval.
        /// </summary>
        private const int kGCCollectNowMinMB = 20;
        private const int kFileCountGCCollect = 50;
        private const int kGCCollectIntervalLong = 30 * 1000;
        /// <summary>
        /// Lower-case extensions with the leading dot, as FileInfo.Extension returns them;
        /// VerifyResource reports Success for these without looking up or hashing the file.
        /// </summary>
        private static readonly HashSet<string> _skipFileValidationList = new HashSet<string>
        {
            ".png", ".ico", ".jpg", ".woff", ".tiff", ".mp4", ".mp3", ".pdb", ".map", ".ttf"
        };

        /// <summary>
        /// Info about the publish key used signing hash value
        /// </summary>
        const string kStorePublicKeyPem = "-----BEGIN PUBLIC KEY-----\nMIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDTyKO+ElRBCl8lLYaCHbkk352b\npptBTKG7l6Y/uX7M1b+pYeb59MVx5z6pTihXTljHCHcjUM8e8wA9JIrkRhJrTTmq\nnKYBYo4laZlKukmhjLfqX1EcH0/ZeTo4ulMijgj6+Xy7qsSyawiFyrTVNHfFeqd5\nvb8z8ojiN93cdksvMQIDAQAB\n-----END PUBLIC KEY-----";

        /// <summary>
        /// LoadContents holds this for the whole load, so Verify taking it before reading
        /// _contentFileError cannot see a half-finished load.
        /// </summary>
        private readonly object _sync = new object();
        private readonly string _publickKey;

        private readonly ExtensionInfo _extensionData;
        private IExtensionResourceProvider _resourceProvider;

        public string ContentFileVerificationError { get; private set; }
        /// <summary>
        /// Starts at LastReason; LoadContents replaces it with Success, CorruptedHashes or
        /// MissingVerifiedContentsFile.
        /// </summary>
        private eFailureReason _contentFileError = eFailureReason.LastReason;

        /// <summary>
        /// Static, so the collection request in Verify's finally block is serialized across all
        /// verifier instances.
        /// </summary>
        private static object _gcCollectorSync = new object();

        /// <summary>
        /// Null only until LoadContents finishes; a failed load stores an empty struct rather than
        /// null, so later calls skip waiting and return the stored error.
        /// </summary>
        private VerifiedContents? _verifiedContents;
        private Task _LoadVerifyContentTask;
        private long _totalByteRead = 0;

        /// <summary>
        /// A resource provider handed in is the verifier's own: resources are read through it, and
        /// Dispose releases it.
        /// </summary>
        public ContentVerifier(ExtensionInfo data, string publicKey = null, bool sync = false, IExtensionResourceProvider resourceProvider = null)
        {
            _extensionData = data;
            _publickKey = publicKey;
            _resourceProvider = resourceProvider;
            // With sync the manifest is read on the calling thread and the task is already
            // complete; otherwise reading runs on the thread pool and Verify or VerifyResource
            // await it.
            if (sync)
            {
                LoadContents();
                _LoadVerifyContentTask = Task.CompletedTask;
            }
            else
                _LoadVerifyContentTask = Task.Run(() => LoadContents());
        }

        /// <summary>
        /// Returns the first failing stage, with each stage's own reason collapsed: any VerifyJson
        /// failure, including InternalExcption, becomes SignatureError and any VerifyGlobal failure
        /// becomes GlobalHashMismatch.
        /// </summary>
        public async Task<eFailureReason> Verify(bool verifyAllFiles)
        {
            try
            {
                // Waits while either field shows the load as unfinished.
                if ((!this._verifiedContents.HasValue) || this._contentFileError == eFailureReason.LastReason)
                    await WaitForContent();
                lock (_sync)
                {
                    // Don't verify if we had a problem in the past
                    if (this._contentFileError != eFailureReason.Success)
                        return this._contentFileError;
                }

                // Verify signature on verified_contents
                eFailureReason res = await VerifyJson();
                if (res != eFailureReason.Success)
                    return eFailureReason.SignatureError;

                // A manifest without a global entry is reported as missing rather than as a
                // mismatch.
                if (string.IsNullOrEmpty(this._verifiedContents.Value.GlobalSign))
                    return eFailureReason.MissingVerifiedContentsFile;

                res = await VerifyGlobal();
                if (res != eFailureReason.Success)
                    return eFailureReason.GlobalHashMismatch;

                // Only this flag adds the VerifyAllFiles stage, whose failure is reported as
                // HashMismatch.
                if (verifyAllFiles)
                {
                    res = VerifyAllFiles();
                    if (res != eFailureReason.Success)
                        return eFailureReason.HashMismatch;
                }
            }
            finally
            {
                lock (_gcCollectorSync)
                {
                    // Runs on every exit, including early returns: a large manifest or read volume
                    // asks for a collection at the short minimum interval, otherwise at
                    // kGCCollectIntervalLong.
                    MemoryController.PerformGCCollect(CollectGCNow() ? MemoryController.kGCCollectMinInterval : kGCCollectIntervalLong);
                }
            }
            return eFailureReason.Success;
        }

        /// <summary>
        /// Rebuilds the signed payload: the SHA-256 of the compact hashes JSON becomes "global",
        /// then the compact object holding "hashes" and "global" is hashed and checked against the
        /// manifest signature with kStorePublicKeyPem. JObject keeps insertion order, so adding
        /// "global" before "hashes" would change the string and fail the check.
        /// </summary>
        private async Task<eFailureReason> VerifyJson()
        {
            try
            {
                // Construct local Json verify file content and verify signature
                var jContent = new Newtonsoft.Json.Linq.JObject
                {
                    ["hashes"] = Newtonsoft.Json.Linq.JObject.FromObject(this._verifiedContents.Value.FileContentHashes)
                };

                string globalHash = ConentVerifiyJob.ComputeSha256Hash(jContent["hashes"].ToString(Newtonsoft.Json.Formatting.None).Trim());
                jContent["global"] = globalHash;

                var fullHash = ConentVerifiyJob.ComputeSha256Hash(jContent.ToString(Newtonsoft.Json.Formatting.None).Trim());
                var job = new ConentVerifiyJob(this._extensionData);
                return await job.VerifySignature(this._verifiedContents.Value.Signature, fullHash, kStorePublicKeyPem);
            }
            catch (Exception e)
            {
                // Any exception is logged and reported as InternalExcption, which Verify then
                // turns into SignatureError.
                _logger.LogErrorEx("content file signature verification error'" + this._extensionData.PathOnDisk + "'", e);
                return eFailureReason.InternalExcption;
            }
        }

        /// <summary>
        /// Verify a single resource
        /// </summary>
        /// <param name="relativePath">resource relative path from extension root</param>
        /// <returns>true if resource is verified</returns>
        public async Task<eFailureReason> VerifyResource(string relativePath)
        {
            if ((!this._verifiedContents.HasValue) || this._contentFileError == eFailureReason.LastReason)
                await WaitForContent();

            if (this._contentFileError != eFailureReason.Success)
                return this._contentFileError;

            // Only the extension is taken from FileInfo; the lookup below uses relativePath
            // unchanged, so it must match a manifest key exactly.
            FileInfo f = new FileInfo(relativePath);
            string extention = f.Extension.ToLower();

            // Skip validation for some file types
            if (_skipFileValidationList.Contains(extention))
                return eFailureReason.Success;

            var hashes = this._verifiedContents.Value.FileContentHashes;
            if (hashes == null)
                return eFailureReason.NoHashesForFile;

            // A null map and an unlisted path both give NoHashesForFile.
            if (!hashes.TryGetValue(relativePath, out string hash))
                return eFailureReason.NoHashesForFile;

            // A given resource provider takes precedence: the file is checked synchronously
            // through it and the buffer and byte count it fills are discarded. After Dispose the
            // provider is null, and checks go through the file-based job instead.
            if (_resourceProvider != null)
            {
                byte[] buffer = null;
                long bufferRead = 0;
                return new ContentVerifiyJob(this._extensionData, _resourceProvider).VerifyFileSync(relativePath, hash, ref buffer, ref bufferRead);
            }

            var job = new ConentVerifiyJob(this._extensionData);
            return await job.VerifyFile(relativePath, hash);
        }

        public void Dispose()
        {
            _resourceProvider?.Dispose();
            _resourceProvider = null;
        }

        /// <summary>
        /// Serializes the hashes map compactly, as VerifyJson does, and lets the job check it
        /// against GlobalSign; exceptions are logged and become InternalExcption.
        /// </summary>
        private async Task<eFailureReason> VerifyGlobal()
        {
            try
            {
                // Construct local hashes Json to verify
                Newtonsoft.Json.Linq.JObject jContent = Newtonsoft.Json.Linq.JObject.FromObject(this._verifiedContents.Value.FileContentHashes);
                var job = new ConentVerifiyJob(this._extensionData);
                return await job.VerifyContent(jContent.ToString(Newtonsoft.Json.Formatting.None), this._verifiedContents.Value.GlobalSign);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("global verification error '" + this._extensionData.PathOnDisk + "'", e);
                return eFailureReason.InternalExcption;
            }
        }

        private eFailureReason VerifyAllFiles()
        {
            return eFailureReason.Success;
        }

        /// <summary>
        /// If true, it is time to collect GC again
        /// </summary>
        private bool CollectGCNow()
        {
            // Integer division floors bytes to whole MiB, so 21 MiB is needed to pass 20. For
            // example, no bytes read and 60 manifest entries gives true; an unloaded manifest
            // counts as zero entries.
            return ((_totalByteRead / (1024 * 1024)) > kGCCollectNowMinMB) ||
                    ((this._verifiedContents?.FileContentHashes?.Count ?? 0) > kFileCountGCCollect);
        }

        private async Task WaitForContent()
        {
            try
            {
                // Only an unloaded manifest waits; an exception from the load task is logged as a
                // warning and swallowed, leaving the caller to check _contentFileError.
                if (!this._verifiedContents.HasValue)
                    await _LoadVerifyContentTask;
            }
            catch (Exception e)
            {
                _logger.LogWarningEx("error while waiting for content", e);
            }
        }

        private void LoadContents()
        {
            lock (this._sync)
            {
                // The manifest path is fixed relative to the extension's root on disk.
                string path = Path.Combine(this._extensionData.PathOnDisk, "_metadata/verified_contents.json");
                try
                {
                    var content = File.ReadAllText(path);
                    this._verifiedContents = JsonConvert.DeserializeObject<VerifiedContents>(content);
                    this._contentFileError = eFailureReason.Success;
                }
                catch (Exception e)
                {
                    // Any other failure, including JSON that cannot be parsed, counts as corrupted
                    // hashes; the empty struct marks the load as finished.
                    this._contentFileError = eFailureReason.CorruptedHashes;
                    this._verifiedContents = default(VerifiedContents);
                    // Missing file is not consider validation failed
                    if (e is FileNotFoundException || e is DirectoryNotFoundException)
                        this._contentFileError = eFailureReason.MissingVerifiedContentsFile;
                    _logger.LogError("load content verifier error (" + this._contentFileError.ToString() + ") " + e.Message);
                    _logger.LogErrorEx($"error reading extension '{this._extensionData.UID} ({this._extensionData.Version})' verified_contents.json form '{this._extensionData.PathOnDisk}'", e);
                }
            }
        }
    }

    /// <summary>
    /// Carries no message or inner exception.
    /// </summary>
    public class ExtensionValidationException : Exception
    {
        public ExtensionValidationException()
        {
        }
    }
}
