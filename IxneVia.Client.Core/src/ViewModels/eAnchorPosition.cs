/*
 * Five anchor positions; TopCenter is last, so the four corners keep the values 0 to 3.
 */
namespace IxneVia.Client.Core.ViewModels
{
	public enum eAnchorPosition
	{
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
		TopCenter,
	}
}
