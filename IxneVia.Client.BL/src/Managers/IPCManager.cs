/*
 * Declares IPCManager, whose only member is an empty public constructor.
 */
namespace IxneVia.Client.BL.Managers
{
    public class IPCManager
    {
        public IPCManager()
        {
        }
    }
}
