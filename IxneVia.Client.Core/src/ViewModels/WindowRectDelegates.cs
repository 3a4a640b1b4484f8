using System.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Reads the rectangle of the window connected to a WindowProperties.
    /// </summary>
    public delegate Rect GetWindowRect();

    /// <summary>
    /// Moves and sizes the window connected to a WindowProperties.
    /// </summary>
    public delegate void SetWindowRect(Rect i_Rect);
}
