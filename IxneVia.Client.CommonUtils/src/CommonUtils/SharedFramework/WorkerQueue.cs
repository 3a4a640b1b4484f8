/*
 * Runs queued delegates one at a time in FIFO order, each with its own state, and raises TaskDone
 * or TaskException after each one. Without a dedicated thread, the first add starts a drain loop
 * through QueueAction's BeginInvoke, which runs until the queue is empty and then stops. With a
 * dedicated thread, each add signals an AutoResetEvent that wakes the thread to drain the queue,
 * and Close stops that thread after a final drain. The list, m_IsRunning and the choice to start a
 * drain are all guarded by lock(this).
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public class WorkerQueue
    {
        /// <summary>
        /// One queued piece of work. Nested, so it does not clash with System.Threading.Tasks.Task
        /// in files that import both namespaces.
        /// </summary>
        public delegate void Task(object i_State);

        #region Members

        /// <summary>
        /// Items are added at the tail and taken from the head, always under lock(this).
        /// </summary>
        private LinkedList<TaskItem> m_Queue = new LinkedList<TaskItem>();

        /// <summary>
        /// Used only when there is no dedicated thread; while true, further adds just enqueue
        /// instead of starting a second drain loop.
        /// </summary>
        private bool m_IsRunning;
        /// <summary>
        /// Non-null means dedicated-thread mode; Close sets it to null, and threadRun reads that to
        /// leave its loop, hence volatile.
        /// </summary>
        private volatile Thread m_Thread;

        /// <summary>
        /// Holds the executing thread's id only while a task runs, and -1 otherwise.
        /// </summary>
        private int m_ThreadId = -1;

        private AutoResetEvent m_QueueNotEmpty;

        #endregion // Members

        #region Constructors

        /// <summary>
        /// With true, the thread is started here and waits for the first signal; with false,
        /// nothing runs until the first AddTask.
        /// </summary>
        public WorkerQueue(bool i_UseSingleThread = false)
        {
             if (i_UseSingleThread)
             {
                 m_QueueNotEmpty = new AutoResetEvent(false);
                 m_Thread = new Thread(threadRun);
                 m_Thread.Start();
             }
        }
        #endregion // Constructors

        #region Public Methods

        public void AddTask(Task i_Task)
        {
            addTaskItem(new TaskItem { Task = i_Task });
        }

        public void AddTask(Task i_Task, object i_State)
        {
            addTaskItem(new TaskItem { Task = i_Task, State = i_State });
        }

        #endregion // Public Methods

        #region Events

        public event TaskDone TaskDone;

        private void onTaskDone(TaskItem i_Task)
        {
            TaskDone?.Invoke(i_Task);
        }

        public event TaskException TaskException;

        private void onTaskException(TaskItem i_Task, Exception i_Exception)
        {
            TaskException?.Invoke(i_Task, i_Exception);
        }

        #endregion // Events

        #region Properties

        public string Name { get; set; }

        /// <summary>
        /// True only when called from code running inside a task this queue is currently executing.
        /// </summary>
        public bool IsCurrentContextRunningInSameThreadAsAction
        {
            get { return m_ThreadId == Thread.CurrentThread.ManagedThreadId; }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Each item is taken under the lock but run outside it, so tasks can be added, even by a
        /// running task, without blocking. The loop ends as soon as it finds the queue empty.
        /// </summary>
        private void processQueue()
        {
            while (true)
            {
                TaskItem task = null;
                lock (this)
                {
                    if (m_Queue.First != null)
                    {
                        task = m_Queue.First.Value;
                        m_Queue.RemoveFirst();
                    }
                }

                if (task == null)
                    break;

                try
                {
                    m_ThreadId = Thread.CurrentThread.ManagedThreadId;
                    try
                    {
                        task.Task(task.State);
                    }
                    finally
                    {
                        // Reset in finally so a throwing task never leaves the id set.
                        m_ThreadId = -1;
                    }
                    onTaskDone(task);
                }
                catch (Exception ex)
                {
                    // Also reached if a TaskDone handler throws, so a task that completed can
                    // still be reported through TaskException; either way the loop goes on to the
                    // next item.
                    onTaskException(task, ex);
                }

            }
        }

        private void addTaskItem(TaskItem i_TaskItem)
        {
            lock (this)
            {
                m_Queue.AddLast(i_TaskItem);

                // Chooses the mode: start a drain loop if none is running, or wake the dedicated
                // thread.
                if (m_Thread == null)
                {
                    if (m_IsRunning == false)
                    {
                        m_IsRunning = true;

                        new QueueAction(
                            () =>
                            {
                                try
                                {
                                    processQueue();
                                }
                                finally
                                {
                                    lock (this)
                                    {
                                        m_IsRunning = false;
                                    }
                                }
                            }
                        ).BeginInvoke(null, null);
                    }
                }
                else
                    m_QueueNotEmpty.Set();
            }
        }

        /// <summary>
        /// Several Sets while the thread is busy collapse into one wake-up, which is enough because
        /// processQueue empties the whole queue.
        /// </summary>
        private void threadRun(object i_State)
        {
            while(m_Thread != null)
            {
                m_QueueNotEmpty.WaitOne();
                processQueue();
            }

            // Runs tasks added before Close took effect before the event is disposed.
            processQueue();
            m_QueueNotEmpty.Close();
            m_QueueNotEmpty = null;
        }


        /// <summary>
        /// Has an effect only in dedicated-thread mode; the Set wakes the waiting thread so it sees
        /// the null and exits.
        /// </summary>
        public void Close()
        {
            if (m_Thread!= null)
            {
                m_Thread = null;
                m_QueueNotEmpty.Set();
            }
        }
        #endregion // Methods
    }

    /// <summary>
    /// Pairs a delegate with its state and is the object passed to TaskDone and TaskException
    /// handlers.
    /// </summary>
    public class TaskItem
    {
        public object State { get; set; }
        public WorkerQueue.Task Task { get; set; }
    }
}
