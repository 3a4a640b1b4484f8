using System;
using IxneVia.Client.BL;
using IxneVia.Client.Core.Remote;
using IxneVia.Client.Core.Remote.Commands;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxneVia.Tests.Core.Managers
{
    // Remote-control commands, as the client registers its own in the remote controller.
    public class RemoteCommandsTests
    {
        private static (bool ok, JToken payload) Run(Controller controller, string json)
        {
            bool ok = false;
            object payload = null;
            controller.Execute(null, JObject.Parse(json), (r, p) => { ok = r; payload = p; });
            return (ok, payload == null ? null : JToken.FromObject(payload));
        }

        [Fact]
        public void ClientCommands_AnswerFromTheSession()
        {
            LoginSession.Instance.Initialize();
            var controller = new Controller();
            IxneviaCommands.Add(controller);

            var installed = Run(controller, "{ id: 'is-installed', parameters: ['no-such-app'] }");
            Assert.True(installed.ok);
            Assert.False((bool)installed.payload["result"]);

            var missingParameter = Run(controller, "{ id: 'launch-app', parameters: [] }");
            Assert.False(missingParameter.ok);
            Assert.StartsWith("unknown error", (string)missingParameter.payload);
        }
    }
}
