/*
 * Declares a callback that receives a detected process and its usage value.
 */
namespace IxneVia.Client.BL.Managers
{
    public interface IProcessRadar
    {
        void OnProcessDetected(IxneVia.Client.BL.OverlayAdapters.OWProcessInfo info, IxneVia.Client.BL.OverlayAdapters.eProcessUsageValue usage);
    }
}
