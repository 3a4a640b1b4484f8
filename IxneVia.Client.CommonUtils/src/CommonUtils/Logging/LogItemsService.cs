using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Records error and exception reports (LogItem) as files in the "LogItems" folder under the
    /// log path, where they wait to be sent with the logs, and picks the log files that go with a
    /// report.
    /// </summary>
    public class LogItemsService
    {
        private const string k_ItemsFolder = "LogItems";
        private const string k_ItemExtension = ".item";

        private readonly string m_ItemsPath;
        private readonly object m_Sync = new object();
        private string m_LastTrace = string.Empty;

        public LogItemsService(string i_LogPath, AttachmentsByTypeId i_AttachmentsByTypeId)
        {
            m_ItemsPath = string.IsNullOrEmpty(i_LogPath) ? null : Path.Combine(i_LogPath, k_ItemsFolder);
        }

        public void LogError(string i_ExceptionID, string i_Message, string i_SubSystem, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, bool i_InGame, string i_LastGame, string i_Extra, string i_TypeId)
        {
            Save(new LogItem(i_ExceptionID, i_Message, i_SubSystem, i_ScreenWidth, i_ScreenHeight, i_VersionId, m_LastTrace, i_InGame, i_LastGame, i_Extra, i_TypeId));
        }

        public void LogException(Exception i_Exception, string i_SubSystem, int i_ScreenWidth, int i_ScreenHeight, string i_VersionId, bool i_InGame, string i_LastGame, string i_Extra, string i_TypeId)
        {
            var item = new LogItem(i_Exception, i_SubSystem, i_ScreenWidth, i_ScreenHeight, i_VersionId, m_LastTrace, i_InGame, i_LastGame, i_Extra, i_TypeId);
            m_LastTrace = item.EId;
            Save(item);
        }

        /// <summary>
        /// No upload endpoint for stored items exists in this code base: the items stay in the
        /// LogItems folder, which travels with the log files.
        /// </summary>
        public void SendOldExceptions()
        {
        }

        private void Save(LogItem i_Item)
        {
            if (m_ItemsPath == null)
            {
                return;
            }

            lock (m_Sync)
            {
                Directory.CreateDirectory(m_ItemsPath);
                File.WriteAllText(Path.Combine(m_ItemsPath, i_Item.RandomId + k_ItemExtension), i_Item.saveToString());
            }
        }

        /// <summary>
        /// The newest i_MaxFiles log files (*.log, *.txt) of a folder, newest first. With
        /// i_CopyFilesInUse each is first copied to a temp folder, so a log still being written is
        /// read as a stable copy.
        /// </summary>
        public static List<string> GetLogsFilesToUpload(string i_Folder, int i_MaxFiles, bool i_CopyFilesInUse)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(i_Folder) || !Directory.Exists(i_Folder))
            {
                return result;
            }

            var files = new DirectoryInfo(i_Folder).GetFiles()
                .Where(f => f.Extension.Equals(".log", StringComparison.OrdinalIgnoreCase) || f.Extension.Equals(".txt", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Take(i_MaxFiles);

            string tempFolder = i_CopyFilesInUse ? HelperCommonConfiguration.GenerateTempFolder() : null;
            foreach (var file in files)
            {
                if (tempFolder == null)
                {
                    result.Add(file.FullName);
                    continue;
                }

                string copy = Path.Combine(tempFolder, file.Name);
                using (var source = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var target = File.Create(copy))
                {
                    source.CopyTo(target);
                }
                result.Add(copy);
            }
            return result;
        }
    }
}
