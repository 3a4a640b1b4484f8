using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using IxneVia.Client.BL;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>
    /// The session is one per process, so its start-up stages are recorded from the moment the
    /// test assembly loads, before any test can initialize it. The test host has no entry
    /// assembly to find the store beside, so the store's file is put where an installed client
    /// keeps it. The client initializes the session on its one UI thread, whose context the
    /// managers and services queue their work on; here a thread of its own plays that part.
    /// </summary>
    internal static class SessionStages
    {
        public static readonly List<string> Raised = new List<string>();

        [ModuleInitializer]
        internal static void Record()
        {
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
