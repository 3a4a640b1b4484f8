/*
 * Three notification types; UserEnteredChannel is the zero default.
 */
namespace IxneVia.Client.Core.ViewModels
{
	public enum eTeamSpeakNotificationType
	{
		UserEnteredChannel,
		UserLeftChannel,
		UserIsTalking,
	}
}
