/*
 * Exposes only Post, with the SendOrPostCallback signature and a state object.
 */
using System.Threading;

namespace IxneVia.BL.Interfaces.Synchronization
{
    public interface ISynchronizationContext
    {
        void Post(SendOrPostCallback d, object state);
    }
}
