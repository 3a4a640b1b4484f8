using System.Collections.Generic;
using Newtonsoft.Json;

namespace ODKv2API
{
    /// <summary>The app-facing file API (extensions.io); page script reaches its methods by name.</summary>
    public interface IIxneviaExtensionsIO : IApiInstance
    {
    }

    public enum FileType
    {
        File,
        Directory,
    }

    /// <summary>A file or folder, by its path relative to the storage space.</summary>
    public class Content
    {
        [JsonProperty("type")]
        public FileType Type { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }
    }

    public class DeleteResult : JSFunctionBaseResult
    {
        /// <summary>What could not be deleted when a folder was deleted only in part.</summary>
        [JsonProperty("undeletedContent", NullValueHandling = NullValueHandling.Ignore)]
        public Content[] UndeletedContent { get; set; }
    }

    public class DirResult : JSFunctionBaseResult
    {
        [JsonProperty("files", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Files { get; set; }

        [JsonProperty("directories", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Directories { get; set; }
    }

    public class ExistResult : JSFunctionBaseResult
    {
        [JsonProperty("type")]
        public FileType Type { get; set; }
    }

    public class ReadTextFileResult : JSFunctionBaseResult
    {
    }

    public class GetStoragePathResult : JSFunctionBaseResult
    {
        [JsonProperty("path")]
        public string Path { get; set; }
    }

    /// <summary>What an app asks for when its logs are uploaded.</summary>
    public class UploadClientLogsOptions
    {
        /// <summary>A prefix for the names of the uploaded files.</summary>
        public string FilePrefix { get; set; }
    }
}

namespace ODKv2API.Internal
{
    /// <summary>The internal file API that trusted apps use.</summary>
    public interface IIxneviaInternalIO : IApiInstance
    {
    }

    public class DeleteParameters
    {
        public string Path { get; set; }

        /// <summary>Also delete what a folder holds; unset means no.</summary>
        public bool? Recursive { get; set; }
    }
}
