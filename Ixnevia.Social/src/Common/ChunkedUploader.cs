using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixnevia.Social.Common
{
    /// <summary>
    /// Uploads a media file to the media upload service in chunks and returns the uploaded
    /// media's URL: init (provider, app, name, size), one PUT per chunk, then complete. The
    /// address follows RestApiRequest.BaseAddress where that setting is set.
    /// </summary>
    public class ChunkedUploader
    {
        private const string kUploadApiUrl = "https://upload.video-pages.example";
        private static readonly HttpClient s_Http = new HttpClient();

        public class Parameters
        {
            public Parameters(string provider, FileInfo file, string appUid = "owclient", uint chunkSize = 1024 * 1024)
            {
                Provider = provider;
                File = file;
                AppUid = appUid;
                ChunkSize = chunkSize;
            }

            public string Provider { get; }
            public FileInfo File { get; }
            public string AppUid { get; }
            public uint ChunkSize { get; }
        }

        private readonly Parameters _params;

        public ChunkedUploader(Parameters parameters)
        {
            _params = parameters ?? throw new ArgumentNullException(nameof(parameters));
        }

        /// <summary>
        /// Returns null when the service refuses a step; progress is reported in percent after
        /// each chunk.
        /// </summary>
        public async Task<string> UploadFileAsync(CancellationToken? token = null, Action<int> onProgress = null)
        {
            var ct = token ?? CancellationToken.None;
            long size = _params.File.Length;
            var init = await Send(HttpMethod.Post, "/upload/init", Json(new
            {
                provider = _params.Provider,
                appUid = _params.AppUid,
                fileName = _params.File.Name,
                size,
                chunkSize = _params.ChunkSize
            }), ct);
            string uploadId = (string)init?["uploadId"];
            if (string.IsNullOrEmpty(uploadId))
            {
                return null;
            }

            var buffer = new byte[_params.ChunkSize];
            using (var stream = _params.File.OpenRead())
            {
                long sent = 0;
                for (int index = 0; sent < size; index++)
                {
                    ct.ThrowIfCancellationRequested();
                    int read = await stream.ReadAsync(buffer, 0, buffer.Length, ct);
                    var chunk = new ByteArrayContent(buffer, 0, read);
                    if (await Send(HttpMethod.Put, "/upload/" + uploadId + "/" + index, chunk, ct) == null)
                    {
                        return null;
                    }
                    sent += read;
                    onProgress?.Invoke((int)(sent * 100 / size));
                }
            }

            ct.ThrowIfCancellationRequested();
            var done = await Send(HttpMethod.Post, "/upload/" + uploadId + "/complete", null, ct);
            return (string)done?["url"];
        }

        private static StringContent Json(object body)
        {
            return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        private static async Task<JObject> Send(HttpMethod method, string path, HttpContent content, CancellationToken ct)
        {
            var request = new HttpRequestMessage(method, RestApiRequest.ApplyBaseAddress(kUploadApiUrl + path)) { Content = content };
            using (var response = await s_Http.SendAsync(request, ct))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }
                string body = await response.Content.ReadAsStringAsync();
                return string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
            }
        }
    }
}
