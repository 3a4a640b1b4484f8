/*
 * Three channel window states; Operational is the zero default.
 */
namespace IxneVia.Client.Core.ViewModels
{
	public enum eTeamSpeakChannelWindowState
	{
		Operational,
		NoActiveChannel,
		ConnectionError,
	}
}
