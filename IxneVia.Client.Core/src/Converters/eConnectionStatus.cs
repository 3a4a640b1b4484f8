/*
 * Enum of four connection statuses; a new field starts as WaitingForConnection, the zero value.
 */
namespace IxneVia.Client.Core.Converters
{
	public enum eConnectionStatus
	{
		WaitingForConnection,
		Connecting,
		Connected,
		Disconnecting
	}
}
