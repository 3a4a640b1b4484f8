namespace IxneVia.BL.Interfaces.EventArgs
{
    /// <summary>
    /// Raised by the media recorder when a capture has been saved.
    /// </summary>
    public class MediaSavedEventArgs : System.EventArgs
    {
    }
}
