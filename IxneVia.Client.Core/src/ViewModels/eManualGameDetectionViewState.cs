/*
 * Five view states for manual detection; GameSelection is the zero default.
 */
namespace IxneVia.Client.Core.ViewModels
{
	public enum eManualGameDetectionViewState
	{
		GameSelection,
		GameAlreadyInstalledError,
		FolderSelection,
		DetectionSuccessful,
		DetectionError,
	}
}
