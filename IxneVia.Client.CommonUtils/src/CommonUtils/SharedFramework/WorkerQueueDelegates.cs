using System;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public delegate void TaskDone(TaskItem i_Task);

    public delegate void TaskException(TaskItem i_Task, Exception i_Exception);

    /// <summary>
    /// A drain of a WorkerQueue, started on the thread pool with BeginInvoke.
    /// </summary>
    public delegate void QueueAction();
}
