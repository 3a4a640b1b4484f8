using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public class ActionQueueUnhandledExceptionEventArgs : EventArgs
    {
        public ActionQueueUnhandledExceptionEventArgs(Exception i_Exception)
        {
            Exception = i_Exception;
        }

        public Exception Exception { get; }
    }

    /// <summary>
    /// Runs a service's work on two sides: sync actions are posted to the service's
    /// synchronization context (its owner's thread, normally the UI), async actions run one at a
    /// time, in order, on the queue's worker (a dedicated thread, or a thread-pool drain). A
    /// failing action is reported through ThreadDispatcherUnhandledException.
    /// </summary>
    public class ActionQueue
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        private readonly ISynchronizationContext m_SyncContext;
        private readonly string m_Name;
        private readonly object m_Sync = new object();
        private readonly LinkedList<KeyValuePair<Action, bool>> m_AsyncActions = new LinkedList<KeyValuePair<Action, bool>>();
        private readonly List<Action> m_BlockedSyncActions = new List<Action>();
        private readonly AutoResetEvent m_AsyncPending;
        private int m_SyncThreadId;
        private int m_Incarnation;
        private bool m_Draining;
        private bool m_SyncBlocked;
        private readonly bool m_ErrorsAreFatal;

        public ActionQueue(ISynchronizationContext i_SyncContext, Type i_Owner, bool i_DedicatedThread = false)
            : this(i_SyncContext, i_Owner?.Name, i_DedicatedThread)
        {
        }

        /// <summary>
        /// Created on its owner's thread, which counts as the sync thread until a sync action
        /// runs on the context.
        /// </summary>
        /// <param name="errorsAreFatal">True: an action's exception is rethrown after it is reported.</param>
        public ActionQueue(ISynchronizationContext i_SyncContext, string i_Name, bool i_DedicatedThread = false, bool errorsAreFatal = false)
        {
            m_SyncContext = i_SyncContext;
            m_Name = i_Name ?? "ActionQueue";
            m_ErrorsAreFatal = errorsAreFatal;
            m_SyncThreadId = Thread.CurrentThread.ManagedThreadId;
            if (i_DedicatedThread)
            {
                m_AsyncPending = new AutoResetEvent(false);
                new Thread(dedicatedThreadRun) { IsBackground = true, Name = m_Name }.Start();
            }
        }

        public event EventHandler<ActionQueueUnhandledExceptionEventArgs> ThreadDispatcherUnhandledException;

        /// <summary>
        /// Posts the action to the sync context (runs it in line when there is none). While an
        /// action registered with startSyncActionsBlocked runs, sync actions wait for it.
        /// </summary>
        public void RegisterSyncAction(Action i_Action)
        {
            lock (m_Sync)
            {
                if (m_SyncBlocked)
                {
                    m_BlockedSyncActions.Add(i_Action);
                    return;
                }
            }
            postSync(i_Action);
        }

        /// <summary>
        /// Queues the action for the worker; i_RunFirst puts it ahead of the waiting ones. Without
        /// ignoreExceptions, an exception of the action is reported and then thrown on.
        /// </summary>
        public void RegisterAsyncAction(Action i_Action, bool i_RunFirst = false, bool ignoreExceptions = true)
        {
            enqueueAsync(i_Action, i_RunFirst, ignoreExceptions);
        }

        /// <summary>
        /// An async action that awaits: the worker waits for it before taking the next one.
        /// </summary>
        public void RegisterAsyncAction(Func<Task> i_Action, bool i_RunFirst = false)
        {
            enqueueAsync(() => i_Action().GetAwaiter().GetResult(), i_RunFirst);
        }

        /// <summary>
        /// i_SyncPre on the sync context, then i_Async on the worker, then i_SyncPost on the sync
        /// context; any of them may be null. With startSyncActionsBlocked, other sync actions wait
        /// until i_Async has finished.
        /// </summary>
        public void RegisterAction(Action i_SyncPre, Action i_Async, Action i_SyncPost = null, bool startSyncActionsBlocked = false)
        {
            RegisterSyncAction(() =>
            {
                i_SyncPre?.Invoke();
                if (startSyncActionsBlocked)
                {
                    lock (m_Sync)
                    {
                        m_SyncBlocked = true;
                    }
                }
                enqueueAsync(() =>
                {
                    try
                    {
                        i_Async?.Invoke();
                    }
                    finally
                    {
                        if (startSyncActionsBlocked)
                        {
                            unblockSyncActions();
                        }
                        if (i_SyncPost != null)
                        {
                            RegisterSyncAction(i_SyncPost);
                        }
                    }
                }, false);
            });
        }

        /// <summary>
        /// Drops every async action still waiting; the ones registered from now on run.
        /// </summary>
        public void NewIncarnation()
        {
            lock (m_Sync)
            {
                m_Incarnation++;
                m_AsyncActions.Clear();
            }
        }

        /// <summary>
        /// True on the sync thread.
        /// </summary>
        public bool isSameThread()
        {
            return Thread.CurrentThread.ManagedThreadId == m_SyncThreadId;
        }

        /// <summary>
        /// Throws unless called on the sync thread.
        /// </summary>
        public void CheckSync()
        {
            if (!isSameThread())
            {
                throw new InvalidOperationException(m_Name + ": CheckSync failed, not on the sync thread");
            }
        }

        /// <summary>
        /// Throws when called on the sync thread: the caller may block (an async action, or a
        /// library's or helper process's own thread).
        /// </summary>
        public void CheckAsync()
        {
            if (isSameThread())
            {
                throw new InvalidOperationException(m_Name + ": CheckAsync failed, on the sync thread");
            }
        }

        private void postSync(Action i_Action)
        {
            if (m_SyncContext == null)
            {
                runSync(i_Action);
                return;
            }
            m_SyncContext.Post(state => runSync(i_Action), null);
        }

        private void runSync(Action i_Action)
        {
            m_SyncThreadId = Thread.CurrentThread.ManagedThreadId;
            run(i_Action);
        }

        private void unblockSyncActions()
        {
            Action[] blocked;
            lock (m_Sync)
            {
                m_SyncBlocked = false;
                blocked = m_BlockedSyncActions.ToArray();
                m_BlockedSyncActions.Clear();
            }
            foreach (Action action in blocked)
            {
                postSync(action);
            }
        }

        private void enqueueAsync(Action i_Action, bool i_RunFirst, bool i_IgnoreExceptions = true)
        {
            if (i_Action == null)
            {
                return;
            }

            lock (m_Sync)
            {
                int incarnation = m_Incarnation;
                Action action = () =>
                {
                    if (incarnation == m_Incarnation)
                    {
                        i_Action();
                    }
                };
                if (i_RunFirst)
                {
                    m_AsyncActions.AddFirst(new KeyValuePair<Action, bool>(action, i_IgnoreExceptions));
                }
                else
                {
                    m_AsyncActions.AddLast(new KeyValuePair<Action, bool>(action, i_IgnoreExceptions));
                }

                if (m_AsyncPending != null)
                {
                    m_AsyncPending.Set();
                }
                else if (!m_Draining)
                {
                    m_Draining = true;
                    ThreadPool.QueueUserWorkItem(state => drain(true));
                }
            }
        }

        private void dedicatedThreadRun()
        {
            while (true)
            {
                m_AsyncPending.WaitOne();
                drain(false);
            }
        }

        private void drain(bool i_PoolDrain)
        {
            while (true)
            {
                KeyValuePair<Action, bool> next;
                lock (m_Sync)
                {
                    if (m_AsyncActions.First == null)
                    {
                        if (i_PoolDrain)
                        {
                            m_Draining = false;
                        }
                        return;
                    }
                    next = m_AsyncActions.First.Value;
                    m_AsyncActions.RemoveFirst();
                }
                run(next.Key, !next.Value);
            }
        }

        private void run(Action i_Action, bool i_Rethrow = false)
        {
            try
            {
                i_Action();
            }
            catch (Exception ex)
            {
                var handler = ThreadDispatcherUnhandledException;
                if (handler == null)
                {
                    s_Logger.LogErrorEx(m_Name + ": unhandled exception in an action", ex);
                }
                else
                {
                    handler(this, new ActionQueueUnhandledExceptionEventArgs(ex));
                }
                if (m_ErrorsAreFatal || i_Rethrow)
                {
                    throw;
                }
            }
        }
    }
}
