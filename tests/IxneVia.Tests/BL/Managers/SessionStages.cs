using System.Collections.Generic;
using System.Runtime.CompilerServices;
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
    /// keeps it.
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
        }
    }
}
