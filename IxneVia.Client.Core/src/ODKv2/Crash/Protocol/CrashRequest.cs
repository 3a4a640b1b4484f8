/*
 * JSON body posted by the crash handler to the crash and logs endpoints; property names are sent
 * exactly as written, including lowercase.
 */
namespace IxneVia.Client.Core.ODKv2.Crash.Protocol
{
    class CrashRequest : DataBase<CrashRequest>
    {
        public string uid { get; set; }
        public string version { get; set; }
        public string ixneviaVersion { get; set; }
        public string muid { get; set; }
        public string username { get; set; }
        public string reason { get; set; }
        public string filePrefix { get; set; }
        public string muidV2 { get; set; }
    }
}
