/*
 * Exposes whether the overlay is currently in the foreground.
 */
namespace IxneVia.BL.Interfaces.Services
{
    public interface IOverlayModel
    {
        bool InForeground { get; }
    }
}
