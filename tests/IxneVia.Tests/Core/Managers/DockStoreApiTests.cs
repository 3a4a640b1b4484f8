using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using IxneVia.BL.Communication;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Service;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Marketplace;
using IxneVia.Client.Core.Managers;
using IxneVia.Tests.CommonUtils;
using Xunit;

namespace IxneVia.Tests.Core.Managers
{
    /// <summary>
    /// Test helper: the client's store-to-dock pipe service, with the store connected to it and
    /// reading, on a thread of its own, what the client sends.
    /// </summary>
    public sealed class StoreConnection : IDisposable
    {
        public readonly DockStoreApiService Service;
        private readonly NamedPipeClientStream m_Store;
        private readonly BlockingCollection<PipeMessageArgs> m_Received = new BlockingCollection<PipeMessageArgs>();

        public StoreConnection()
        {
            LoginSession.Instance.Initialize();
            Service = new DockStoreApiService();
            m_Store = new NamedPipeClientStream(".", Consts.k_IxneviaPipeName, PipeDirection.InOut);
            m_Store.Connect(10000);
            SpinWait.SpinUntil(Service.HasOpenConnections, 10000);
            new Thread(() =>
            {
                try
                {
                    while (true)
                        m_Received.Add((PipeMessageArgs)new BinaryFormatter().Deserialize(m_Store));
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>The arguments of the next named callback the client sent the store.</summary>
        public object[] Next(string i_Callback)
        {
            PipeMessageArgs message;
            do
            {
                Assert.True(m_Received.TryTake(out message, 20000), "no " + i_Callback);
            }
            while (message.MethodName != i_Callback);
            return (object[])message.Args;
        }

        public void Dispose()
        {
            Service.Dispose();
            m_Store.Dispose();
        }
    }

    /// <summary>
    /// The store talks to the client over the dock's named pipe; the client's answers are
    /// the store callbacks, each sent to the store as a method name and its arguments.
    /// </summary>
    [Collection("IxneviaServer")]
    public class DockStoreApiTests : IClassFixture<StoreConnection>
    {
        private readonly StoreConnection m_Store;

        public DockStoreApiTests(StoreConnection i_Store)
        {
            m_Store = i_Store;
        }

        [Fact]
        public void TheStoreGetsTheLocalAppsAtStart_AndAnErrorCallbackWhereTheClientCannotAnswer()
        {
            m_Store.Service.Initialize();
            object[] apps = m_Store.Next("getLocalAppsSuccessCallback");
            Assert.Equal(0L, apps[0]);
            Assert.IsType<LocalAppData[]>(apps[1]);

            m_Store.Service.getAppStatus("no.such.app", 7);
            Assert.Equal(new object[] { 7L, eInstallState.NotInstalled }, m_Store.Next("getAppStatusCallback"));

            // The chat is not signed in here, so the friendship requests cannot be counted.
            m_Store.Service.getPendingFriendshipRequestsCount(8);
            Assert.Equal(new object[] { 8L, "Not connected to chat service" }, m_Store.Next("getPendingFriendshipRequestsCountErrorCallback"));
        }

        [Fact]
        public void ARedeemThatFails_IsAnsweredWithAnErrorCarryingWhyItFailed()
        {
            var service = LoginSession.Instance.IxneviaService;
            string serverUrl = service.ServerUrl;
            using (var server = new LocalHttpServer())
            {
                service.ServerUrl = server.BaseUrl;
                try
                {
                    server.Answers["/store/redeem"] = Tuple.Create(200, "{\"Status\":\"WrongRedeemCode\",\"Result\":\"Success\"}");
                    m_Store.Service.redeemAppCode("WRONG-1", 9);
                    object[] refused = m_Store.Next("redeemAppCodeErrorCallback");
                    Assert.Equal(9L, refused[0]);
                    Assert.Equal(eRedeemResultStatus.WrongRedeemCode, ((RedeemAppResult)refused[1]).Status);

                    // The service redeemed the code for an app this client does not know.
                    server.Answers["/store/redeem"] = Tuple.Create(200, "{\"Status\":\"SUCCESS\",\"AppID\":\"no.such.app\",\"AuthorizationKey\":\"k\",\"Result\":\"Success\"}");
                    m_Store.Service.redeemAppCode("CODE-2", 10);
                    object[] unknown = m_Store.Next("redeemAppCodeErrorCallback");
                    Assert.Equal(10L, unknown[0]);
                    Assert.Equal(eRedeemResultStatus.CodeNotFound, ((RedeemAppResult)unknown[1]).Status);
                }
                finally
                {
                    service.ServerUrl = serverUrl;
                }
            }
        }
    }
}
