/*
 * Enum of two content alignments; ToRect is the zero default.
 */
namespace IxneVia.Client.Core.Controls
{
	public enum eSpeechBubbleContentAlignment
	{
		ToRect,
		Stretch
	}
}
