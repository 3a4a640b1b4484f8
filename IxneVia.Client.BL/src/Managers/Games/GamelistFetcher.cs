/*
 * Brings the local game list up to date with the server's version. It asks the service whether the
 * list changed since currentVersion, then tries a diff download that an external updater process
 * merges with the old list. When that fails it downloads the full gzip list. Downloaded files are
 * decompressed into the app-data folder and parsed into a BOCDictionary<GameInfo>. A successful
 * list is passed to the callback with its file path and version. Nothing reaches the callback when
 * the list is unchanged or both routes fail.
 */
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils;
using TelviZa;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using IxneVia.Client.API;

namespace IxneVia.Client.BL.Managers.Games
{
    internal sealed class GamelistFetcher
    {
        static ILogger s_Logger = LogHelper.GetLogger(false);


        /// <summary>
        /// Final list file name is the URL's last segment without ".gz", e.g.
        /// ".../GamesList.57.xml.gz" becomes AppData\GamesList.57.xml; the diff route and the full
        /// route both end at this name.
        /// </summary>
        private static String GetNewGameListFilePath(GameListResult data)
        {
            return Path.Combine(SettingsManager.IxneviaAppDataFolder, Path.GetFileName(data.GameListGzipURL.Replace(".gz", "")));
        }

        /// <summary>
        /// Tries the diff route first and returns as soon as it yields a parsable list; otherwise,
        /// including when the diff step throws, it falls back to the full download.
        /// </summary>
        public static void FetchServer(int currentVersion, String localfilePath, Action<BOCDictionary<GameInfo>, String, int> callback)
        {
            var data = LoginSession.Instance.IxneviaService.CheckGameListBlocking(currentVersion);
            // Only UnChanged stops here; every other status goes on to download.
            if (data.GameListStatus == eGameListStatus.UnChanged)
                return; //nothing to do
            s_Logger.LogInfo("Downloading game list version: {0}", data.GameListVersion);

            bool downloaded = false;
            try
            {
                downloaded = DownloadDiffGameList(currentVersion, ref localfilePath, data);
                if (downloaded)
                {
                    s_Logger.LogInfo("Try to load diff game list");
                    var list = TryToLoadNewGameList(GetNewGameListFilePath(data));
                    if (list != null)
                    {
                        s_Logger.LogInfo("Loaded game list from diff");
                        callback(list, GetNewGameListFilePath(data), data.GameListVersion);
                        return;
                    }
                    else
                    {
                        // A diff that downloaded but does not parse is treated as not downloaded,
                        // so the full list is fetched next.
                        downloaded = false;
                    }

                }
            }
            catch (Exception exc)
            {
                s_Logger.LogErrorEx("fail to download diff gamelist ", exc);
            }
            if (!downloaded)
            {
                s_Logger.LogInfo("No Diff  game list version: {0}", data.GameListGzipURL);
                DownloadGameList(currentVersion, data, callback);
            }

        }

        /// <summary>
        /// Downloads to a "Downloading_" name, parses it and only then moves it onto the final
        /// name, so a failed download or parse leaves the existing list file in place.
        /// </summary>
        private static bool DownloadGameList(int currentVersion, GameListResult data, Action<BOCDictionary<GameInfo>, String, int> callback)
        {
            try
            {
                String path = Path.Combine(SettingsManager.IxneviaAppDataFolder, "Downloading_" + Path.GetFileName(data.GameListGzipURL.Replace(".gz", "")));
                if (File.Exists(path))
                {
                    // DownloadFile opens with FileMode.CreateNew, which fails on an existing file,
                    // so a leftover from an earlier attempt must be removed first.
                    File.Delete(path);
                }
                if (!DownloadFile(path, data.GameListGzipURL))
                {
                    return false;
                }
                var list = TryToLoadNewGameList(path);
                if (list == null)
                {
                    s_Logger.LogError("Fail to load new game list:" + path);
                    return false;
                }

                string newGamelistFilePath = string.Empty;

                try
                {
                    newGamelistFilePath = Path.Combine(SettingsManager.IxneviaAppDataFolder, Path.GetFileName(data.GameListGzipURL.Replace(".gz", "")));
                    // A failed rename is only logged; the parsed list is already in memory and the
                    // callback still runs.
                    FilesHelper.MoveFileEx(path, newGamelistFilePath, true);
                }
                catch (Exception exc)
                {
                    s_Logger.LogErrorEx(String.Format("Rename game list file error {0} -> {1} ", path, newGamelistFilePath), exc);
                }

                // Set new one!
                try
                {                    
                    callback(list, newGamelistFilePath, data.GameListVersion);
                }
                catch (Exception exc)
                {
                    s_Logger.LogErrorEx("Set game list callback error", exc);
                }

                // True once the list is parsed, even if the rename or the callback failed, since
                // both errors are caught and logged above.
                return true;
            }
            catch (Exception exc)
            {
                s_Logger.LogErrorEx("Download game list error", exc);
                return false;
            }
        }

        /// <summary>
        /// Parses into a fresh dictionary and returns it only when parsing completes, so callers
        /// get either a whole list or null for a missing or unreadable file.
        /// </summary>
        private static BOCDictionary<GameInfo> TryToLoadNewGameList(string filename)
        {
            BOCDictionary<GameInfo> newList = null;
            try
            {
                if (!File.Exists(filename))
                    return newList;
                BOCDictionary<GameInfo> list = new BOCDictionary<GameInfo>();
                using (FileStream stream = new FileStream(filename, FileMode.Open))
                {
                    prepareSerializer().DeserializeList(stream, list);
                    stream.Close();
                }
                newList = list;
            }
            catch (Exception exc)
            {
                s_Logger.LogErrorEx("Fail to parse new gamelist", exc);
            }
            return newList;
        }

        /// <summary>
        /// Downloads the decompressed diff to a .diff file and copies it to the diff's target name.
        /// It makes sure an old list file exists, then runs the updater with "/GameList old diff
        /// target" and waits up to 10 seconds. Success is judged only by the target list file
        /// existing afterwards.
        /// </summary>
        private static bool DownloadDiffGameList(int currentVersion, ref String localfilePath, GameListResult data)
        {
            if (String.IsNullOrEmpty(data.GameListGzipDiffURL))
                return false;

            s_Logger.LogInfo("download game list diff version: " + data.GameListGzipDiffURL);

            // For a diff URL ending "x.gz" this gives AppData\x.diff and the target AppData\x.
            var diffFile = Path.Combine(SettingsManager.IxneviaAppDataFolder, Path.GetFileName(data.GameListGzipDiffURL.Replace(".gz", ".diff")));
            if (File.Exists(diffFile))
                File.Delete(diffFile);

            String localfilePathNewGz = Path.Combine(SettingsManager.IxneviaAppDataFolder, Path.GetFileName(data.GameListGzipDiffURL.Replace(".gz", "")));
            if (!DownloadFile(diffFile, data.GameListGzipDiffURL))
                return false;

            try
            {
                //update current file to new one
                s_Logger.LogInfo(string.Format("update new game list {0} -> {1} ", diffFile, localfilePathNewGz));
                File.Copy(diffFile, localfilePathNewGz, true);
            }
            catch (Exception exc)
            {
                s_Logger.LogErrorEx("error while copy new game list file", exc);
                return false;
            }

            if (String.IsNullOrEmpty(localfilePath))
            {
                s_Logger.LogInfo("write old gamelist from resource to file");
                // With no local list, the embedded list is written out under the current version,
                // e.g. currentVersion 56 gives AppData\GamesList.56.xml, so the updater has an old
                // file to apply the diff to; the new path flows back to FetchServer through ref.
                localfilePath = Path.Combine(SettingsManager.IxneviaAppDataFolder, string.Format("GamesList.{0}.xml", currentVersion));
                File.WriteAllText(localfilePath, Properties.Resources.GamesList);
            }

            var path = GetNewGameListFilePath(data);

            Process myCurrentProcess = Process.GetCurrentProcess();
            ProcessStartInfo info = new ProcessStartInfo();
            FileInfo myCurrentFileInfo = new FileInfo(myCurrentProcess.MainModule.FileName);
            // Updater location comes from the shared updater helper; if that file is missing,
            // IxneviaUpdater.exe beside the running executable is used.
            var installerFileName = TelviZa.CommonUpdaterMethods.GetUpdaterLocation();
            s_Logger.LogInfo("Updater Running path: {0}", installerFileName);

            //if for some reason it does not exist in commonMethod path, try from current module path
            if (!File.Exists(installerFileName))
            {
                installerFileName = Path.Combine(myCurrentFileInfo.DirectoryName, "IxneviaUpdater.exe");
                s_Logger.LogInfo("Updater Running path (updated): {0}", installerFileName);
            }
            info.FileName = installerFileName;
            // Produces e.g. /GameList "AppData\GamesList.56.xml" "AppData\x.diff"
            // "AppData\GamesList.57.xml", with each path quoted so spaces survive.
            info.Arguments = string.Format("{0} \"{1}\" \"{2}\" \"{3}\"", "/GameList", localfilePath, diffFile, path);
            try
            {
                var process = Process.Start(info);
                // Waits at most 10,000 ms; on timeout the updater is left running and false is
                // returned. Its exit code is not read.
                var result = process.WaitForExit(10000);
                if (!result)
                {
                    s_Logger.LogError("Game list Diff process timeout");
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // The diff file is deleted whether the updater ran, timed out or failed to start.
                try
                {
                    File.Delete(diffFile);
                }
                catch
                {

                }
            }

            return File.Exists(path);
        }

        /// <summary>
        /// Streams the response through gzip decompression straight into tempFile; any error,
        /// including an existing tempFile under CreateNew, is logged and returns false.
        /// </summary>
        private static bool DownloadFile(String tempFile, String url)
        {
            try
            {
                s_Logger.LogInfo("download gamelist from url: " + url);

                using (WebClient client = new WebClient())
                {
                    Ionic.Zlib.GZipStream zipStream = new Ionic.Zlib.GZipStream(client.OpenRead(url), Ionic.Zlib.CompressionMode.Decompress);
                    using (FileStream filestream = new FileStream(tempFile, FileMode.CreateNew))
                    {
                        CommonUtils.SharedFramework.Utils.CopyStream(zipStream, filestream);
                    }
                }
            }
            catch (Exception exc)
            {
                s_Logger.LogErrorEx("download gamelist error", exc);
                return false;
            }

            return File.Exists(tempFile);
        }

        /// <summary>
        /// Same settings as GameListDeserializer's serializer: only GameInfo and string are
        /// registered.
        /// </summary>
        private static XmlSerializer prepareSerializer()
        {
            XmlSerializer serializer = new XmlSerializer(null);
            serializer.Flags = XmlSerializerFlags.EventsDisabled | XmlSerializerFlags.KeepXmlDocument;

            serializer.AddType<GameInfo>();
            serializer.AddType<string>();

            return serializer;
        }
    }
}
