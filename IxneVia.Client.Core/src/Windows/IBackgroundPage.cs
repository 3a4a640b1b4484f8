namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// An app window that has no native window of its own and only hosts the app's background page
    /// (WindowBackgroundPage).
    /// </summary>
    public interface IBackgroundPage : IODKWindow
    {
    }
}
