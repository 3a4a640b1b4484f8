/*
 * Builds a new version of one package file from an older cached copy plus a downloaded binary
 * diff, as an alternative to fetching the full file. TryToDownloadDiff looks in the package's
 * cache folder for a version subfolder that has both an entry in the file's Diff map and the
 * cached file. DownloadDiffFile then fetches that diff into a temporary folder, and
 * ApplyAndVerifyDiff checks, extracts and applies it. The cached zip OPK is first stored as a
 * compound file, the diff is applied with CourgetteDiffHelper, and the result is unpacked and
 * zipped again into app.opk. Progress and completion go to the constructor's callbacks, and each
 * failed step is tracked with an ErrorCode and ends in false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxneVia.Client.CommonUtils.Logging;
using System.Net;
using IxneVia.Client.CommonUtils;
using System.IO;
using Ionic.Zip;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.BL;
using OpenMcdf;
using IxneVia.Client.API;
using System.ComponentModel;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.IxneviaAPI;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// Diff from one source version: the archive address and an optional MD5 of the downloaded
    /// archive; an empty Md5 skips the check.
    /// </summary>
    public class PackageDiffInfo {
        public String Md5 { get; set; }
        public String Url { get; set; }
    }

    class PackageDiffDownloader
    {
        private static readonly ILogger _logger = LogHelper.GetLogger(false);
        
        private readonly PackageFileInfo _info;
        private readonly string _tragetCacheFilePath;
        private readonly ODKv2PackageDownloadHelper.OnFileProgressDelegate _progressCB;
        private readonly ODKv2PackageDownloadHelper.OnFileCompleteDelegate _completCB;

        /// <summary>
        /// The cache file path is not used here except to be passed unchanged to the completion
        /// callback.
        /// </summary>
        public PackageDiffDownloader(PackageFileInfo info,  string tragetCacheFilePath, ODKv2PackageDownloadHelper.OnFileProgressDelegate progressCB, ODKv2PackageDownloadHelper.OnFileCompleteDelegate completCB) {
            _info = info;
            _tragetCacheFilePath = tragetCacheFilePath;
            _progressCB = progressCB;
            _completCB = completCB;
        }

        /// <summary>
        /// Returns true only when a diff was downloaded, applied and handed to the completion
        /// callback. Only the first cached version found with a diff entry and an existing file is
        /// tried. If that diff fails the method returns false without trying other versions, and a
        /// missing helper, missing cache folder, no match or exception also give false.
        /// </summary>
        public async Task<bool> TryToDownloadDiff(string cacheFolder) {
            string packageCachePath = string.Empty;
            try
            {
                {   //check environment
                    if (!CourgetteDiffHelper.IsValid)
                    {
                        _logger.LogWarning("Cannot fing courgette helper");
                        return false;
                    }

                    // Expected layout is cacheFolder/PackageID/version/FileName, with each version
                    // folder's name used as the key into _info.Diff.
                    packageCachePath = Path.Combine(cacheFolder, _info.ContainingPackage.PackageID);

                    if (!Directory.Exists(packageCachePath)) {
                        _logger.LogWarning(String.Format("No package |{0}| cache folder", _info.ContainingPackage.PackageID));
                        return false;
                    }

                    var cachedVersions = Directory.EnumerateDirectories(packageCachePath);
                    foreach (var cachedVersion in cachedVersions)
                    {
                        string fromVersion = null;
                        PackageDiffInfo diffData = null;
                        string existingOPK = null;
                        // Any exception while inspecting one folder skips just that folder.
                        try
                        {
                            fromVersion = new DirectoryInfo(cachedVersion).Name;
                            if (!_info.Diff.TryGetValue(fromVersion, out diffData))
                                continue;

                            if (diffData == null)
                                continue;

                            existingOPK = Path.Combine(cachedVersion, _info.FileName);

                            if (!File.Exists(existingOPK))
                                continue;
                        }
                        catch
                        {
                            continue;
                        }

                        bool cacheOK = await DownloadDiffFile(existingOPK, fromVersion, diffData);
                        if (!cacheOK)
                        {
                            _logger.LogWarning("Fail to download and apply diff, download full version");
                        }
                        return cacheOK;
                    }
                    // no match diff
                }
            }
            catch (Exception e)
            {
                _logger.LogWarningEx("error while download diff version: " + packageCachePath + ". download full version", e);
            }

            _logger.LogInfo(String.Format("Can'y find cached OPK |{0}| for diff ", _info.ContainingPackage.PackageID));
            return false;
        }

        /// <summary>
        /// The numeric values are sent as the tracking event's integer argument, so renumbering
        /// changes the reported data.
        /// </summary>
        private enum ErrorCode
        {
            DownloadException = 0,
            DownloadDiffFailure = 1,
            DiffFileValidationError = 2,
            DiffFileExtractError = 3,
            DiffFileInvalidUncompressedOPKError = 4,
            ApplyDiffFailure = 5,
            CreateOPKFromPackageFailure = 6,
            ExtractOPKFromDiffFailure = 7,
            ApplyDiffException = 8
        }

        /// <summary>
        /// Downloads the diff into its own temporary folder and applies it there. The folder is
        /// deleted in finally whatever the outcome, falling back to a forced delete if the plain
        /// delete left it behind.
        /// </summary>
        private async Task<bool> DownloadDiffFile(string existingOPK, string fromVersion, PackageDiffInfo diffData)
        {
            LoginSession.Instance.IxneviaTracking.TrackEvent(eIxneviaTracking.PackageUpdateDiffDownloadStart, 0, _info.ContainingPackage.PackageID);

            _logger.LogVerbose("Start download delta diff [{0}] for: {1}", diffData.Url, _info.DownloadUrl);

            string diffOriginalFileName = string.Empty;
            try
            {
                var uri = new Uri(diffData.Url);
                diffOriginalFileName = Path.GetFileName(uri.LocalPath);
            }
            catch
            {
                // Used when the URL cannot be parsed; for example, version 1.2 to 1.3 gives
                // 1.2_to_1.3.diff.7z, which ExtractDiff expects to unpack to 1.2_to_1.3.diff.
                diffOriginalFileName = fromVersion + "_to_" + _info.ContainingPackage.PackageVersion + ".diff.7z";
            }

            string tempFolder = HelperCommonConfiguration.GenerateTempFolder(null, _info.ContainingPackage.PackageID + "_diff");

            string dowloadTempPath = Path.Combine(tempFolder, diffOriginalFileName);
            try
            {
                bool downloaded = false;
                using (var client = new WebClient())
                {
                    AsyncCompletedEventHandler localCompletedHandler = null;
                    DownloadProgressChangedEventHandler localProgressHandler = null;
                    localProgressHandler = (sender, e) =>
                    {
                        // The download fills the first half of the progress range: 60% of the diff
                        // reports 30.
                        UpdateProgress((int)(e.ProgressPercentage * 0.5));
                    };

                    localCompletedHandler = (sender, e) =>
                    {
                        // Sets downloaded and detaches both handlers. A failed or cancelled
                        // download makes the awaited task throw, which the catch reports as
                        // DownloadException.
                        downloaded = !e.Cancelled && e.Error == null;
                        client.DownloadFileCompleted -= localCompletedHandler;
                        client.DownloadProgressChanged -= localProgressHandler;
                    };

                    client.DownloadFileCompleted += localCompletedHandler;
                    client.DownloadProgressChanged += localProgressHandler;

                    await client.DownloadFileTaskAsync(diffData.Url, dowloadTempPath);
                }

                if (!downloaded) {
                    ReportDiffError(ErrorCode.DownloadDiffFailure);
                    return false; // the diff download was not completed
                }

                // Runs while the temporary folder still exists; the folder is removed only in
                // finally after this returns.
                return ApplyAndVerifyDiff(existingOPK, tempFolder, dowloadTempPath, diffData);
            }
            catch (Exception ex)
            {
                ReportDiffError(ErrorCode.DownloadException);
                _logger.LogErrorEx("Download file error:" + diffData.Url, ex);
            }
            finally {
                try
                {
                    Directory.Delete(tempFolder, true);
                }
                catch {
                }
                finally {
                    if (Directory.Exists(tempFolder)) {
                        FilesHelper.ForceDeleteDirectory(tempFolder, true);
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// Runs validate, extract, store existing OPK uncompressed, apply, rebuild OPK, stopping at
        /// the first failing step and tracking its ErrorCode. On success it reports 100% and passes
        /// the rebuilt app.opk to the completion callback. That file lies in the folder
        /// DownloadDiffFile deletes after this returns, so the callback must use or move it before
        /// returning.
        /// </summary>
        private bool ApplyAndVerifyDiff(String existingOPK, String tempFolder, String downloadedFile, PackageDiffInfo diffData)
        {
            try
            {
                // Fixed progress mark between the download half and the remaining steps.
                UpdateProgress(75);
                if (!ValidateDiff(downloadedFile, diffData.Md5))
                {
                    ReportDiffError(ErrorCode.DiffFileValidationError);
                    return false; // invalid diff file
                }

                string unZippedDiff = string.Empty;
                if (!ExtractDiff(downloadedFile, out unZippedDiff))
                {
                    ReportDiffError(ErrorCode.DiffFileExtractError);
                    return false; // error extract diff file
                }

                //store existing OPK as uncompressed
                string unCompressedOPKPackage = null;
                if (!StoreExistingOPKAsUnCompressed(existingOPK, tempFolder, out unCompressedOPKPackage))
                {
                    ReportDiffError(ErrorCode.DiffFileInvalidUncompressedOPKError);
                    return false; // fail to create unzip diffFile
                }
                    

                string outputFile = Path.Combine(tempFolder, "uncompressed_newapp.pkg");
                if (!ApplyDiff(unCompressedOPKPackage, unZippedDiff, outputFile))
                {
                    ReportDiffError(ErrorCode.ApplyDiffFailure);
                    return false; // fail to apply diff on package file
                }

                const string outputOPKFileName = "app.opk";
                string finalOPKFile = Path.Combine(tempFolder, outputOPKFileName);
                if (!CreateNewOPKFromUnCompressed(outputFile, finalOPKFile, tempFolder))
                {
                    ReportDiffError(ErrorCode.CreateOPKFromPackageFailure);
                    return false; // fail to create final opk file
                }

                UpdateProgress(100);

                _completCB(_info, _tragetCacheFilePath, _info.DownloadUrl, finalOPKFile, new AsyncCompletedEventArgs(null, false, null));

                LoginSession.Instance.IxneviaTracking.TrackEvent(eIxneviaTracking.PackageUpdateDiffApplied, 0, _info.ContainingPackage.PackageID);

                return true;
            }
            catch (Exception ex)
            {
                ReportDiffError(ErrorCode.ApplyDiffException);
                _logger.LogErrorEx("Apply package diff error: " + _info.ContainingPackage.PackageID, ex);
                return false; // fail apply diff
            }
        }

        /// <summary>
        /// Passes the expected MD5 of the new file to the helper; success needs both a true result
        /// from the helper and an existing output file.
        /// </summary>
        private Boolean ApplyDiff(string existingOPK, string unpackDiffFile, string outputFile)
        {
            try
            {
                CourgetteDiffHelper.ApplyDiffParams applyParam = new CourgetteDiffHelper.ApplyDiffParams()
                {
                    OutputFileMD5 = _info.MD5
                };

                if (!CourgetteDiffHelper.ApplyDiff(existingOPK, unpackDiffFile, outputFile, applyParam))
                    return false;

                if (!File.Exists(outputFile))
                {
                    _logger.LogError("Apply diff output file error");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx(String.Format("Apply diff error [{0}, {1}]", existingOPK, unpackDiffFile), ex);
                return false;
            }
        }

        /// <summary>
        /// Reverses StoreExistingOPKAsUnCompressed: unpacks the compound file into a new temp
        /// subfolder and zips that folder into finalOPKFile.
        /// </summary>
        private bool CreateNewOPKFromUnCompressed(string unCompressOPK, string finalOPKFile, String tempFolder)
        {
            try
            {
                var unpackedTargetDirectory = HelperCommonConfiguration.GenerateTempFolder(tempFolder);
                OpenMcdf.Utils.ExtractCompoundFileToDirectory(unCompressOPK, unpackedTargetDirectory);
                FilesHelper.PackZip(finalOPKFile, unpackedTargetDirectory, true);

                if (!File.Exists(finalOPKFile))
                {
                    _logger.LogError(String.Format("Fail creating opk [{0}] file from package [{1} -{2}]", finalOPKFile, _info.ContainingPackage.PackageID, _info.ContainingPackage.PackageVersion));
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Fail to create OPK from uncompressed file:" + _info.ContainingPackage.PackageID, ex);
                return false;
            }
        }

        private bool ValidateOPKFromDiff(String outputFile)
        {
            try
            {
                using (ZipFile zip1 = new ZipFile(outputFile))
                {
                }
                return true;
            }
            catch { 
                return false;
            }
        }

        /// <summary>
        /// Unzips the cached OPK into a temp subfolder and stores its contents as the compound file
        /// app_uncompress.pkg, the form the diff applies to. The out value is set before success is
        /// known, so only the return value tells whether it is usable.
        /// </summary>
        private bool StoreExistingOPKAsUnCompressed(String existingOPK, String tempFolder, out String unCompressedOPKPackage)
        {
            unCompressedOPKPackage = null;

            try
            {
                string unpackedFolder = HelperCommonConfiguration.GenerateTempFolder(tempFolder);

                FilesHelper.UnpackZip(existingOPK, unpackedFolder);

                unCompressedOPKPackage = Path.Combine(tempFolder, "app_uncompress.pkg");

                try
                {
                    // Clears a file left by an earlier attempt; errors are ignored, and a real
                    // problem shows up in the existence check below.
                    File.Delete(unCompressedOPKPackage);
                }
                catch
                {
                }

                OpenMcdf.Utils.CreateCompoundFileForDirectory(unpackedFolder, unCompressedOPKPackage);

                if (!File.Exists(unCompressedOPKPackage))
                {
                    _logger.LogError("fail to create uncompressed package");
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Diff apply: existing uncompressed OPK error", e);
                return false;
            }
        }

        /// <summary>
        /// Extracts the archive next to itself and expects a file named like the archive minus its
        /// last extension. For a.diff.7z, ChangeExtension with an empty string gives a.diff., and
        /// removing the trailing dot gives a.diff.
        /// </summary>
        private bool ExtractDiff(string zippedDiffFilePath, out string unZippedDiff)
        {
            unZippedDiff = null;

            try
            {
                unZippedDiff = Path.ChangeExtension(zippedDiffFilePath, "");
                unZippedDiff = unZippedDiff.Remove(unZippedDiff.Length - 1);

                string directory = Path.GetDirectoryName(zippedDiffFilePath);

                Nsis7zHandler.Extract(zippedDiffFilePath, directory);

                if (!File.Exists(unZippedDiff))
                {
                    _logger.LogWarning("fail to extract diff file  (expected file not found): " + unZippedDiff);
                    return false;
                }

                return true;
            }
            catch (Exception e) {
                _logger.LogErrorEx("Error extracting package diff file", e);
                return false;
            }
        }

        /// <summary>
        /// Progress is reported against the full file's DownloadUrl, the same key the full download
        /// would use.
        /// </summary>
        private void UpdateProgress(int progressPercentage)
        {
            ProgressChangedEventArgs ee = new ProgressChangedEventArgs(progressPercentage, null);
            _progressCB(_info, _info.DownloadUrl, ee);
        }

        /// <summary>
        /// Tracking errors are swallowed so reporting cannot change the outcome of the diff
        /// attempt.
        /// </summary>
        private void ReportDiffError(ErrorCode errorCode)
        {
            try
            {
                LoginSession.Instance.IxneviaTracking.TrackEvent(eIxneviaTracking.PackageUpdateDiffDownloadError, (int)errorCode, _info.ContainingPackage.PackageID);
            }
            catch { 
            }
        }

        /// <summary>
        /// A null or empty MD5 accepts the file unchecked; otherwise the hashes are compared
        /// ignoring case.
        /// </summary>
        private static Boolean ValidateDiff(string diffFilePath, string md5)
        {
            if (string.IsNullOrEmpty(md5))
                return true;

            string localMD5 = FilesHelper.GetMD5HashFromFile(diffFilePath);
            if (md5.Equals(localMD5, StringComparison.InvariantCultureIgnoreCase))
                return true;

            _logger.LogError(String.Format("diff file error, invalid checksum {0} [{1}]", localMD5, md5));
            return false;
        }
    }
}
