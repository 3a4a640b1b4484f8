using System;
using System.IO;
using System.Text;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// Keeps a report of a handled exception as a text file in the crashes folder
    /// (HelperCommonConfiguration.CrashesFolder), where the logs that are sent pick it up.
    /// </summary>
    public static class CrashExceptionsHandler
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>Writes the report; the path of the file, or null when it could not be written.</summary>
        public static string SaveException(Exception i_Exception, string i_Source, string i_Version = null, string i_Url = null,
            string i_Id = null, string i_UserName = null, string i_Comment = "", string i_ExtraInfo = null)
        {
            try
            {
                var report = new StringBuilder();
                report.AppendLine("Time: " + DateTime.UtcNow.ToString("o"));
                report.AppendLine("Source: " + i_Source);
                AppendIfSet(report, "Version", i_Version);
                AppendIfSet(report, "Url", i_Url);
                AppendIfSet(report, "Id", i_Id);
                AppendIfSet(report, "User", i_UserName);
                AppendIfSet(report, "Comment", i_Comment);
                AppendIfSet(report, "Extra", i_ExtraInfo);
                report.AppendLine(i_Exception?.ToString());

                Directory.CreateDirectory(HelperCommonConfiguration.CrashesFolder);
                string path = Path.Combine(HelperCommonConfiguration.CrashesFolder,
                    string.Format("{0}_{1:yyyyMMdd_HHmmss_fff}_{2}.txt", i_Source, DateTime.UtcNow, Guid.NewGuid().ToString("N").Substring(0, 8)));
                File.WriteAllText(path, report.ToString());
                return path;
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx("could not save the exception report of " + i_Source, ex);
                return null;
            }
        }

        /// <summary>A report with no real exception, so that the logs are sent when the user asks for it.</summary>
        public static string SaveDummyException(string i_Url, string i_Id)
        {
            return SaveException(new Exception("Logs requested by the user"), "Logs", null, i_Url, i_Id);
        }

        private static void AppendIfSet(StringBuilder i_Report, string i_Name, string i_Value)
        {
            if (!string.IsNullOrEmpty(i_Value))
            {
                i_Report.AppendLine(i_Name + ": " + i_Value);
            }
        }
    }
}
