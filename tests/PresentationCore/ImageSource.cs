// Test-only shim of WPF's PresentationCore, copied beside the tests: Mono has no WPF, so the media elements
// (IxneVia.BL.Interfaces' IMediaElement, whose Thumbnail is an ImageSource) cannot even be loaded there. This names the one type
// their signatures need, so the tests can hold them; it has no members, and nothing draws an image through it.
// On Windows the framework's own PresentationCore (in the GAC) is loaded instead.
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}
