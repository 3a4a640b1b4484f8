/*
 * Five indication states; Invisible is the zero default.
 */
namespace IxneVia.Client.Core.ViewModels
{
	public enum eRecordingIndicationState
	{
		Invisible,
		Dot,
		DotAndTimer,
		DotAndMessage,
		CameraAndMessage,
	}
}
