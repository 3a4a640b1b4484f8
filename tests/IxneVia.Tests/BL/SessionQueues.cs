using System;
using System.Diagnostics;
using System.Threading;
using IxneVia.Client.CommonUtils.SharedFramework;
using Xunit;

namespace IxneVia.Tests.BL
{
    /// <summary>
    /// Test helper: the session's services keep their models on their queue's sync side (the
    /// client's UI thread), so the tests read and drive them there.
    /// </summary>
    internal static class SessionQueues
    {
        public static T OnSync<T>(ActionQueue i_Queue, Func<T> i_Work)
        {
            T value = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            i_Queue.RegisterSyncAction(() =>
            {
                try { value = i_Work(); }
                catch (Exception ex) { error = ex; }
                finally { done.Set(); }
            });
            Assert.True(done.Wait(20000));
            if (error != null)
            {
                throw new Exception("failed on the sync side", error);
            }
            return value;
        }

        public static void OnSync(ActionQueue i_Queue, Action i_Work)
        {
            OnSync(i_Queue, () => { i_Work(); return 0; });
        }

        /// <summary>Waits until the client's UI thread has run all it was handed so far.</summary>
        public static void Drain()
        {
            var done = new ManualResetEventSlim();
            IxneVia.Client.BL.LoginSession.Instance.SyncContext.Post(_ => done.Set(), null);
            Assert.True(done.Wait(20000));
        }

        public static bool WaitFor(Func<bool> i_Condition)
        {
            var clock = Stopwatch.StartNew();
            while (!i_Condition() && clock.ElapsedMilliseconds < 30000)
            {
                Thread.Sleep(20);
            }
            return i_Condition();
        }
    }
}
