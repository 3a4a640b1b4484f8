using IxneVia.Client.Core.Remote.Commands;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxneVia.Tests.Core.Managers
{
    // The remote capture command answers for the recorder app, and only while it is installed.
    public class RemoteCaptureCommandTests
    {
        [Fact]
        public void Capture_IsRefusedWhileTheRecorderAppIsNotInstalled()
        {
            var command = new VideoRecorderCommand();
            bool? ok = null;
            object payload = null;

            command.Execute(null, new JObject(), new JArray("screenshot"), (r, p) => { ok = r; payload = p; });

            Assert.Equal("capture", command.Id);
            Assert.False(ok);
            Assert.Equal(command.kResultNotInstalled, payload);
        }
    }
}
