/*
 * Delegate that takes no arguments and returns a URL string.
 */
namespace IxneVia.Client.Core.ViewModels
{
	public delegate string CustomizeURL();
}
