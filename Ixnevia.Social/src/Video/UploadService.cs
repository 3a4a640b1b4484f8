using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IxneVia.BL.Interfaces.ODKv2;
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Share;

namespace Ixnevia.Video
{
    /// <summary>
    /// Where the outcome of an app's video upload is reported.
    /// </summary>
    public interface IUploadCallbacks
    {
        void OnResult(IShareResultCallback args);
    }

    /// <summary>
    /// An app's request to upload a video file: the app's id of the upload (by which it can cancel
    /// it) and the app's UID.
    /// </summary>
    public class UploadVideoParams
    {
        public string ID { get; set; }

        public string AppID { get; set; }

        public FileInfo File { get; set; }

        public IUploadCallbacks Callbacks { get; set; }
    }

    /// <summary>
    /// Uploads an app's video file to the client's own media upload service (ChunkedUploader,
    /// whose address follows the social base-address setting) and gives the uploaded video's URL.
    /// </summary>
    public class UploadService
    {
        private const string kProvider = "ixnevia";

        public async Task<ShareResult> Upload(UploadVideoParams vidParams, CancellationToken token)
        {
            if (vidParams.File == null || !vidParams.File.Exists)
            {
                return new ShareResult(ApiStatus.Create(false, ApiStatus.Error.MissingFile));
            }

            string url = await new ChunkedUploader(new ChunkedUploader.Parameters(kProvider, vidParams.File, vidParams.AppID))
                .UploadFileAsync(token);
            return string.IsNullOrEmpty(url)
                ? new ShareResult(ApiStatus.Create(false, ApiStatus.Error.ChunkedUploader))
                : new ShareResult(ApiStatus.Create(), url);
        }
    }
}
