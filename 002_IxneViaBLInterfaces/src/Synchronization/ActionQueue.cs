using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using IxneVia.BL.Interfaces.Synchronization;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public class ActionQueueUnhandledExceptionEventArgs : EventArgs
    {
        public ActionQueueUnhandledExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    /// <summary>
    /// A service's work queue: sync actions are posted to the given synchronization context (the
    /// UI thread), async actions run one at a time, in order, on the queue's own worker thread.
    /// An action that throws raises ThreadDispatcherUnhandledException (unless it was registered to
    /// ignore exceptions); when errors are fatal the worker then stops taking actions.
    /// </summary>
    public class ActionQueue
    {
        private readonly ISynchronizationContext m_SyncContext;
        private readonly bool m_ErrorsAreFatal;
        private readonly BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();
        private readonly Thread m_Worker;
        private volatile bool m_Stopped;

        public event EventHandler<ActionQueueUnhandledExceptionEventArgs> ThreadDispatcherUnhandledException;

        public ActionQueue(ISynchronizationContext syncContext, string name, bool errorsAreFatal = true)
        {
            m_SyncContext = syncContext;
            m_ErrorsAreFatal = errorsAreFatal;
            m_Worker = new Thread(Run) { IsBackground = true, Name = name };
            m_Worker.Start();
        }

        public void RegisterSyncAction(Action action)
        {
            if (m_SyncContext == null)
            {
                RegisterAsyncAction(action);
                return;
            }
            m_SyncContext.Post(_ => Execute(action, false), null);
        }

        public void RegisterAsyncAction(Action action, bool ignoreExceptions = false)
        {
            if (!m_Stopped)
            {
                m_Queue.Add(() => Execute(action, ignoreExceptions));
            }
        }

        public void RegisterAsyncAction(Func<Task> action, bool ignoreExceptions = false)
        {
            RegisterAsyncAction(() => action().GetAwaiter().GetResult(), ignoreExceptions);
        }

        /// <summary>
        /// Runs syncAction on the synchronization context, then queues asyncAction.
        /// </summary>
        public void RegisterAction(Action syncAction, Action asyncAction)
        {
            RegisterSyncAction(() =>
            {
                syncAction();
                RegisterAsyncAction(asyncAction);
            });
        }

        public bool isSameThread()
        {
            return Thread.CurrentThread == m_Worker;
        }

        [Conditional("DEBUG")]
        public void CheckSync()
        {
            Debug.Assert(!isSameThread(), "Expected to run outside the action queue's worker thread");
        }

        [Conditional("DEBUG")]
        public void CheckAsync()
        {
            Debug.Assert(isSameThread(), "Expected to run on the action queue's worker thread");
        }

        private void Run()
        {
            foreach (var action in m_Queue.GetConsumingEnumerable())
            {
                action();
                if (m_Stopped)
                {
                    return;
                }
            }
        }

        private void Execute(Action action, bool ignoreExceptions)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (ignoreExceptions)
                {
                    return;
                }
                ThreadDispatcherUnhandledException?.Invoke(this, new ActionQueueUnhandledExceptionEventArgs(ex));
                if (m_ErrorsAreFatal)
                {
                    m_Stopped = true;
                }
            }
        }
    }
}
