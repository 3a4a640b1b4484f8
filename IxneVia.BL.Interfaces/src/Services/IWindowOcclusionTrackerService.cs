/*
 * Takes the overlay service at initialization and tracks visibility of window objects.
 */
namespace IxneVia.BL.Interfaces.Services
{
    public interface IWindowOcclusionTrackerService
    {
        void Initialize(IOverlayService overlayService);
        void TrackVisiblity(object window);
    }
}
