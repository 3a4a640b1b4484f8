using System.Collections.Concurrent;
using System.Linq;
using IxneVia.Client.BL;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>
    /// The session's internet connection watch tells each change once. Its own checks ping
    /// the network, whatever that answers here, so the test flips the state the way a check does
    /// and holds only to what a change must raise.
    /// </summary>
    public class InternetConnectionTests
    {
        [Fact]
        public void AChangeIsToldOnce_AndTheSameStateAgainIsNotTold()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var watch = LoginSession.Instance.InternetConnectionManager;
            var told = new ConcurrentQueue<bool>();
            watch.InternetConnectionChanged += (s, e) => told.Enqueue(e.ConnectedToTheInternet);
            bool now = watch.IsConnectedToTheInternet;

            watch.IsConnectedToTheInternet = !now;
            watch.IsConnectedToTheInternet = !now;
            Assert.True(SessionQueues.WaitFor(() => told.Any()));
            SessionQueues.Drain();

            Assert.Equal(!now, told.First());
            bool[] values = told.ToArray();
            Assert.All(values.Skip(1).Select((v, i) => v != values[i]), Assert.True);
        }
    }
}
