/*
 * Two launcher states; Operational is the zero default.
 */
namespace IxneVia.Client.Core.ViewModels
{
	public enum eTeamSpeakLauncherOperationalState
	{
		Operational,
		Suspended,
	}
}
