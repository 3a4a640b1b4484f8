/*
 * Server reply deciding whether logs are uploaded and where; an empty URL skips that upload.
 */
namespace IxneVia.Client.Core.ODKv2.Crash.Protocol
{
    class CrashResponse : DataBase<CrashResponse>
    {
        public bool SendLogs;
        public string SendUrl = string.Empty;
        public string LogExceptionId;
        public string sendOwnLogsUrl = string.Empty;
    }
}
