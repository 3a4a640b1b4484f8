/*
 * Defines the handler signature for desktop shortcut change notifications.
 */
namespace IxneVia.Client.BL.Managers
{
	public delegate void DesktopShortcutChangedDelegate(object sender, DesktopShortcutChangedEventArgs e);
}
