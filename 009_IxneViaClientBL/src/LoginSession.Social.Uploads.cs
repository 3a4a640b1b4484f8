using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        /// <summary>The uploads of screenshots and videos that the older networks share.</summary>
        public UploadManager UploadManager { get; private set; }

        partial void createUploadManager()
        {
            UploadManager = new UploadManager();
        }
    }
}
