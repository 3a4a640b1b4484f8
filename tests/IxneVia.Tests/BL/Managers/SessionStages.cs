using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using IxneVia.Client.BL;

[assembly: Xunit.TestFramework("IxneVia.Tests.BL.Managers.SessionStages+Framework", "IxneVia.Tests")]

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>
    /// The session is one per process, so its start-up stages are recorded as the test framework
    /// starts, before any test can initialize it. The test host has no entry assembly to find the
    /// store beside, so the store's file is put where an installed client keeps it. The client initializes the session on its one UI thread, whose context the
    /// managers and services queue their work on; here a thread of its own plays that part.
    /// </summary>
    internal static class SessionStages
    {
        public static readonly List<string> Raised = new List<string>();
        private static int s_Recorded;

        /// <summary>Test helper: xunit's framework, which records the stages and starts the session before the tests run.</summary>
        public sealed class Framework : Xunit.Sdk.XunitTestFramework
        {
            public Framework(Xunit.Abstractions.IMessageSink i_Sink) : base(i_Sink)
            {
                Record();
            }
        }

        internal static void Record()
        {
            // Discovery and the run may share the framework's domain: the session starts once.
            if (Interlocked.Exchange(ref s_Recorded, 1) == 1)
                return;
            string store = IxneVia.Client.CommonUtils.HelperCommonConfiguration.IxneviaStoreVersionsFolder;
            System.IO.Directory.CreateDirectory(store);
            if (!System.IO.File.Exists(System.IO.Path.Combine(store, "appstore.json")))
                System.IO.File.WriteAllText(System.IO.Path.Combine(store, "appstore.json"), "{}");

            var session = LoginSession.Instance;
            session.LoginSessionInitialized += (s, e) => Raised.Add("initialized");
            session.OnExtensionDataManagerReady += (s, e) => Raised.Add("extensions");
            session.DoneBLInitialize += (s, e) => Raised.Add("done");
            session.FailedBLInitialize += (s, e) => Raised.Add("failed");
            new ClientThreadContext().Send(_ => session.Initialize(), null);
        }

        /// <summary>Test helper: a context that runs the posted work, one item after another, on one thread.</summary>
        private sealed class ClientThreadContext : SynchronizationContext
        {
            private readonly BlockingCollection<Action> m_Work = new BlockingCollection<Action>();

            public ClientThreadContext()
            {
                new Thread(() =>
                {
                    foreach (Action work in m_Work.GetConsumingEnumerable())
                    {
                        // Set for each item: Mono may leave the thread another context after a wait.
                        SetSynchronizationContext(this);
                        try { work(); } catch (Exception) { }
                    }
                }) { IsBackground = true, Name = "client UI" }.Start();
            }

            public override void Post(SendOrPostCallback d, object state) => m_Work.Add(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                var done = new ManualResetEventSlim();
                m_Work.Add(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
