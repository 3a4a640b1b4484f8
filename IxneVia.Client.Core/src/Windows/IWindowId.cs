/*
 * Contract that exposes a window's string identifier.
 */
namespace IxneVia.Client.Core.Windows
{
    public interface IWindowId
    {
        string WindowID { get; }
    }
}
