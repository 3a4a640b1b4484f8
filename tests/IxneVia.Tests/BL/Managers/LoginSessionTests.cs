using System.Collections.Generic;
using IxneVia.Client.BL;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    public class LoginSessionTests
    {
        [Fact]
        public void InitializeSignalsEachStageOnceAndInOrder()
        {
            var session = LoginSession.Instance;
            var stages = new List<string>();
            session.LoginSessionInitialized += (s, e) => stages.Add("initialized");
            session.OnExtensionDataManagerReady += (s, e) => stages.Add("extensions");
            session.DoneBLInitialize += (s, e) => stages.Add("done");
            session.FailedBLInitialize += (s, e) => stages.Add("failed");

            Assert.True(session.Initialize());
            Assert.True(session.Initialize());

            Assert.Equal(new[] { "initialized", "extensions", "done" }, stages);
        }
    }
}
