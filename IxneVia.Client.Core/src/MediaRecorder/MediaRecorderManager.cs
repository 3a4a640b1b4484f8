namespace IxneVia.Client.Core.MediaRecorder
{
    /// <summary>
    /// What the client knows of its media recorder window (the gallery of the captured media): the
    /// window reports when it is shown, and remote commands ask.
    /// </summary>
    public class MediaRecorderManager
    {
        public bool IsGalleryWindowVisible { get; private set; }

        public void SetIsMediaRecorderWindowShown(bool i_IsShown)
        {
            IsGalleryWindowVisible = i_IsShown;
        }
    }
}
