/*
 * Enum naming two storyboards; ContentToCover is the zero default.
 */
namespace IxneVia.Client.Core.Controls
{
	public enum eTSLauncherStoryboards
	{
		ContentToCover,
		CoverToContent,
	}
}
