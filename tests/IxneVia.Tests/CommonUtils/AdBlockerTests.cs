using System.Collections.Generic;
using System.Linq;
using System.Net;
using IxneVia.Client.CommonUtils.Helper;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    public class AdBlockerTests
    {
        private sealed class Machine : ILocalAdBlockerEnvironment
        {
            public string AutoConfigUrl { get; set; }
            public eRootCaLocation Ca { get; set; }
            public Dictionary<string, string> Run { get; } = new Dictionary<string, string>();
            public HashSet<string> Files { get; } = new HashSet<string>();
            public eRootCaLocation FindRootCa(string commonName) => commonName == "Zen Personal CA" ? Ca : eRootCaLocation.None;
            public string GetRunValue(string name) => Run.TryGetValue(name, out string v) ? v : null;
            public bool LocalAppDataFileExists(string relativePath) => Files.Contains(relativePath);
        }

        private sealed class Network : IBlockerProbeNetwork
        {
            public Dictionary<string, eDnsOutcome> Dns { get; } = new Dictionary<string, eDnsOutcome>();
            public HashSet<string> DirectFails { get; } = new HashSet<string>();
            public HashSet<string> ProxyFails { get; } = new HashSet<string>();
            public HashSet<string> Hosts { get; } = new HashSet<string>();
            public eDnsOutcome Resolve(string host) => Dns.TryGetValue(host, out eDnsOutcome o) ? o : eDnsOutcome.Resolved;
            public bool HostsFileMaps(string host) => Hosts.Contains(host);
            public HttpAnswer Head(string url, bool viaSystemProxy) =>
                (viaSystemProxy ? ProxyFails : DirectFails).Contains(url) ? HttpAnswer.Response(403, 0) : HttpAnswer.Response(200, 10);
        }

        [Fact]
        public void AProductIsDetectedByAnyOfItsSignalsOnly()
        {
            var machine = new Machine { AutoConfigUrl = " http://127.0.0.1:8080/proxy.pac?x=1&V=3 " };
            Assert.True(LocalAdBlockerDetector.Detect(LocalAdBlockerSignature.Known, machine).Single().PacActive);

            machine.AutoConfigUrl = "http://10.0.0.1/proxy.pac?v=3";
            Assert.Empty(LocalAdBlockerDetector.Detect(LocalAdBlockerSignature.Known, machine));
            machine.AutoConfigUrl = "http://localhost/proxy.pac?vv=3";
            Assert.Empty(LocalAdBlockerDetector.Detect(LocalAdBlockerSignature.Known, machine));

            machine.Run["Zen"] = @"C:\old\zen.exe";
            Assert.Empty(LocalAdBlockerDetector.Detect(LocalAdBlockerSignature.Known, machine));
            machine.Run["Zen"] = @"C:\zen\zen.exe --START";
            machine.Ca = eRootCaLocation.Machine;
            machine.Files.Add(@"Zen\Config\config.json");
            LocalAdBlockerDetection detection = LocalAdBlockerDetector.Detect(LocalAdBlockerSignature.Known, machine).Single();
            Assert.True(detection.Autostart && detection.AppData);
            Assert.Equal("machine", detection.ToAnalyticsExtras()["ca"]);
        }

        [Fact]
        public void AnInjectedProductIsReportedOncePerApp()
        {
            var latch = new LocalAdBlockerInjectionLatch(LocalAdBlockerSignature.Known);
            Assert.True(latch.TryObserve("LOCAL.irbis.sh", "app1", out LocalAdBlockerSignature signature));
            Assert.Equal("zen", signature.Product);
            Assert.False(latch.TryObserve("local.irbis.sh", "app1", out _));
            Assert.True(latch.TryObserve("local.irbis.sh", "app2", out _));
            Assert.False(latch.TryObserve("example.com", "app3", out _));
        }

        [Fact]
        public void TheProbeNamesTheLayerThatBlocksEachBait()
        {
            var gpt = new BlockerBait("gpt", "https://ads.example/gpt.js", eBaitKind.Ads);
            var hosts = new BlockerBait("hosts", "https://ads2.example/a.js", eBaitKind.Ads);
            var net = new BlockerBait("net", "https://t.example/", eBaitKind.Telemetry);
            var proxy = new BlockerBait("proxy", "https://t2.example/", eBaitKind.Telemetry);
            var unknown = new BlockerBait("unknown", "https://u.example/", eBaitKind.Ads);
            var network = new Network();
            network.Dns["ads.example"] = eDnsOutcome.Sinkholed;
            network.Dns["ads2.example"] = eDnsOutcome.NotFound;
            network.Hosts.Add("ads2.example");
            network.Dns["u.example"] = eDnsOutcome.Failed;
            network.DirectFails.Add(net.Url);
            network.ProxyFails.Add(proxy.Url);
            var baits = new[] { gpt, hosts, net, proxy, unknown };

            BlockerProbeResult result = BlockerOutcomeProbe.Run(baits, "https://control.example/", network, true);

            Assert.True(result.Conclusive);
            Assert.Equal(new[] { eBaitVerdict.Dns, eBaitVerdict.Hosts, eBaitVerdict.Network, eBaitVerdict.Proxy, eBaitVerdict.Unknown },
                baits.Select(b => result.VerdictFor(b.Id)).ToArray());
            Assert.Equal("dns,hosts,network,proxy", result.Layers);
            Assert.Equal(eBaitVerdict.Ok, BlockerOutcomeProbe.Run(new[] { proxy }, "https://control.example/", network, false).VerdictFor("proxy"));

            network.DirectFails.Add("https://control.example/");
            BlockerProbeResult offline = BlockerOutcomeProbe.Run(baits, "https://control.example/", network, true);
            Assert.False(offline.Conclusive || offline.AnyBlocked);
        }

        [Fact]
        public void SinkholesAndProxyEndpointsAreClassified()
        {
            Assert.Equal(eDnsOutcome.Sinkholed, BlockerOutcomeProbe.ClassifyAddresses(new[] { IPAddress.Parse("0.0.0.0"), IPAddress.Parse("::ffff:192.168.1.2") }));
            Assert.Equal(eDnsOutcome.Resolved, BlockerOutcomeProbe.ClassifyAddresses(new[] { IPAddress.Parse("127.0.0.1"), IPAddress.Parse("8.8.8.8") }));
            Assert.Equal(eDnsOutcome.NotFound, BlockerOutcomeProbe.ClassifyAddresses(new IPAddress[0]));

            Assert.Equal("loopback", BlockerOutcomeProbe.ProxyKindValue(SystemProxySettings.Create("http://localhost:9/p.pac", "http=10.1.2.3:80;https=10.1.2.3:81")));
            Assert.Equal("private", BlockerOutcomeProbe.ProxyKindValue(SystemProxySettings.Create(null, "172.20.0.1:8080")));
            Assert.Equal("external", BlockerOutcomeProbe.ProxyKindValue(SystemProxySettings.Create(null, "8.8.4.4:8080")));
            Assert.Equal("unknown", BlockerOutcomeProbe.ProxyKindValue(SystemProxySettings.Create(null, "proxy.corp:8080")));
            Assert.False(BlockerOutcomeProbe.IsProxyConfigured(SystemProxySettings.Create(" ", null)));
            Assert.Equal(new[] { "ads.example" }, SystemHostsFile.ParseEntriesFor(new[] { "0.0.0.0 ads.example other # t.example", "#1.1.1.1 t.example" }, new[] { "ADS.example", "t.example" }).Select(e => e.Host));
        }
    }
}
