using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.CommonUtils.SharedFramework;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    [Collection("CommonUtils threads")]
    public class ActionQueueTests
    {
        /// <summary>Test helper: a sync context that runs posted work on one thread of its own.</summary>
        private sealed class OwnThreadContext : ISynchronizationContext
        {
            private readonly BlockingCollection<Action> m_Work = new BlockingCollection<Action>();
            public int ThreadId;

            public OwnThreadContext()
            {
                var thread = new Thread(() => { foreach (Action a in m_Work.GetConsumingEnumerable()) a(); }) { IsBackground = true };
                thread.Start();
                ThreadId = thread.ManagedThreadId;
            }

            public void Post(SendOrPostCallback d, object state) => m_Work.Add(() => d(state));
        }

        [Fact]
        public void SyncStepsRunOnTheContextAndAsyncStepsInOrderOnTheWorker()
        {
            var context = new OwnThreadContext();
            var queue = new ActionQueue(context, typeof(ActionQueueTests));
            var steps = new ConcurrentQueue<string>();
            var done = new ManualResetEvent(false);
            bool preOnContext = false, asyncChecked = false, postOnContext = false, syncRefused = false;

            queue.RegisterAction(
                () => { preOnContext = Thread.CurrentThread.ManagedThreadId == context.ThreadId; steps.Enqueue("pre"); },
                () => { queue.CheckAsync(); asyncChecked = true; Thread.Sleep(50); steps.Enqueue("async"); queue.RegisterSyncAction(() => steps.Enqueue("from async")); },
                () => { postOnContext = queue.isSameThread(); syncRefused = Record.Exception(() => queue.CheckAsync()) is InvalidOperationException; steps.Enqueue("post"); done.Set(); },
                startSyncActionsBlocked: true);

            Assert.True(done.WaitOne(5000));
            Thread.Sleep(100);
            Assert.Equal(new[] { "pre", "async", "from async", "post" }, steps.ToArray());
            Assert.True(preOnContext && asyncChecked && postOnContext && syncRefused);
        }

        [Fact]
        public void ANewIncarnationDropsWaitingWorkAndFailuresAreReported()
        {
            var queue = new ActionQueue(null, "q", true);
            var ran = new ConcurrentQueue<string>();
            var failures = new ConcurrentQueue<Exception>();
            var gate = new ManualResetEvent(false);
            var done = new ManualResetEvent(false);
            var started = new ManualResetEvent(false);
            queue.ThreadDispatcherUnhandledException += (s, e) => failures.Enqueue(e.Exception);

            queue.RegisterAsyncAction(() => { started.Set(); gate.WaitOne(); ran.Enqueue("first"); });
            queue.RegisterAsyncAction(() => ran.Enqueue("stale"));
            Assert.True(started.WaitOne(5000));
            queue.NewIncarnation();
            queue.RegisterAsyncAction(() => throw new InvalidOperationException("bad"));
            queue.RegisterAsyncAction(async () => { await Task.Delay(10); ran.Enqueue("awaited"); });
            queue.RegisterAsyncAction(() => { ran.Enqueue("last"); done.Set(); });
            queue.RegisterAsyncAction(() => ran.Enqueue("urgent"), true);
            gate.Set();

            Assert.True(done.WaitOne(5000));
            Assert.Equal(new[] { "first", "urgent", "awaited", "last" }, ran.ToArray());
            Assert.Equal("bad", Assert.Single(failures).Message);
        }
    }
}
