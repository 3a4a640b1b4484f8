/*
 * Two recorder modes; Screenshot is the zero default.
 */
namespace IxneVia.Client.Core.ViewModels
{
	public enum eMediaRecorderModes
	{
		Screenshot,
		Video,
	}
}
