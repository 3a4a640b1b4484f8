using System.Threading;
namespace IxneVia.BL.Interfaces.Synchronization
{
    public class SyncContextWrapper : ISynchronizationContext
    {
        private SynchronizationContext m_SyncContext;
        
        /// <summary>
        /// Wraps the calling thread's context, or a thread-pool context where it has none.
        /// </summary>
        public static SyncContextWrapper GetCurrent()
        {
            return new SyncContextWrapper(SynchronizationContext.Current ?? new SynchronizationContext());
        }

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
