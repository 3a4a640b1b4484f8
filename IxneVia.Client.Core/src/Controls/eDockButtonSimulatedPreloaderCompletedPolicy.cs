/*
 * Enum of two completion policies; TurnOffPreloaderMode is the zero default.
 */
namespace IxneVia.Client.Core.Controls
{
	public enum eDockButtonSimulatedPreloaderCompletedPolicy
	{
		TurnOffPreloaderMode,
		DoNothing,
	}
}
