using System.Threading;
namespace IxneVia.BL.Interfaces.Synchronization
{
    public class SyncContextWrapper : ISynchronizationContext
    {
        private SynchronizationContext m_SyncContext;
        
        public SyncContextWrapper(SynchronizationContext i_SyncContext)
        {
            m_SyncContext = i_SyncContext;
        }

        /// <summary>
        /// Queues d on the wrapped context. A null context given to the constructor makes every
        /// Post throw.
        /// </summary>
        public void Post(SendOrPostCallback d, object state)
        {
            m_SyncContext.Post(d, state);
        }
    }
}
