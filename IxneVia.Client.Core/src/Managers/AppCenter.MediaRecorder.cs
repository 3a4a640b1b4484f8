using IxneVia.Client.Core.MediaRecorder;

namespace IxneVia.Client.Core.Managers
{
    public partial class AppCenter
    {
        /// <summary>The media recorder window's state.</summary>
        public MediaRecorderManager MediaRecorderManager { get; } = new MediaRecorderManager();
    }
}
