using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using IxneVia.BL.Communication;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Service;
using IxneVia.Client.BL;
using IxneVia.Client.Core.Managers;
using Xunit;

namespace IxneVia.Tests.Core.Managers
{
    /// <summary>
    /// J90: the store talks to the client over the dock's named pipe; the client's answers are
    /// the store callbacks, each sent to the store as a method name and its arguments.
    /// </summary>
    public class DockStoreApiTests
    {
        /// <summary>Reads what the client sends until the named callback comes.</summary>
        private static object[] next(Stream i_Store, string i_Callback)
        {
            var read = Task.Run(() =>
            {
                while (true)
                {
                    var message = (PipeMessageArgs)new BinaryFormatter().Deserialize(i_Store);
                    if (message.MethodName == i_Callback)
                        return (object[])message.Args;
                }
            });
            Assert.True(read.Wait(TimeSpan.FromSeconds(20)), "no " + i_Callback);
            return read.Result;
        }

        [Fact]
        public void TheStoreGetsTheLocalAppsAtStart_AndAnErrorCallbackWhereTheClientCannotAnswer()
        {
            Assert.True(LoginSession.Instance.Initialize());
            using (var service = new DockStoreApiService())
            using (var store = new NamedPipeClientStream(".", Consts.k_IxneviaPipeName, PipeDirection.InOut))
            {
                store.Connect(10000);
                Assert.True(SpinWait.SpinUntil(service.HasOpenConnections, 10000));

                service.Initialize();
                object[] apps = next(store, "getLocalAppsSuccessCallback");
                Assert.Equal(0L, apps[0]);
                Assert.IsType<LocalAppData[]>(apps[1]);

                service.getAppStatus("no.such.app", 7);
                Assert.Equal(new object[] { 7L, eInstallState.NotInstalled }, next(store, "getAppStatusCallback"));

                // The chat is not signed in here, so the friendship requests cannot be counted.
                service.getPendingFriendshipRequestsCount(8);
                Assert.Equal(new object[] { 8L, "Not connected to chat service" }, next(store, "getPendingFriendshipRequestsCountErrorCallback"));
            }
        }
    }
}
