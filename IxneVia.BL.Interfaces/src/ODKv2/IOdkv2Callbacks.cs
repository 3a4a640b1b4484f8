/*
 * Callback payload contracts that map success and error to JSON names, omitting error when it is
 * null. The share variants add progress or url.
 */
using Newtonsoft.Json;

namespace IxneVia.BL.Interfaces.ODKv2
{
    public interface IBaseCallback
    {
        [JsonProperty("success")]
        bool Success { get; set; }
        [JsonProperty("error", DefaultValueHandling = DefaultValueHandling.Ignore)]
        string Error { get; set; }
    }
    public interface IShareProgressCallback : IBaseCallback
    {
        [JsonProperty("progress")]
        int Progress { get; set; }
    }
    public interface IShareResultCallback : IBaseCallback
    {
        [JsonProperty("url")]
        string Url { get; set; }
    }
}
