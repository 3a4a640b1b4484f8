namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// A window whose content the browser renders off screen (OSR) and the overlay can show in a
    /// game.
    /// </summary>
    public interface IOSRWindow
    {
    }
}
