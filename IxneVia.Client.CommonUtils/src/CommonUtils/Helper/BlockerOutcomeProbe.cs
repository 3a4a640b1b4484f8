using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace IxneVia.Client.CommonUtils.Helper
{
    /// <summary>
    /// One URL the blocker probe requests, with its host and whether it stands for ads or
    /// telemetry.
    /// </summary>
    public sealed class BlockerBait
    {
        public string Id { get; private set; }
        public string Url { get; private set; }
        public string Host { get; private set; }
        public eBaitKind Kind { get; private set; }

        public BlockerBait(string id, string url, eBaitKind kind)
        {
            Id = id;
            Url = url;
            // Throws for a URL that is not absolute, so a bad bait fails when the bait is built,
            // not mid-probe.
            Host = new Uri(url).Host;
            Kind = kind;
        }
    }

    /// <summary>
    /// What the client could observe for one HTTP exchange: either a status with its content
    /// length, or the error that kept any response from arriving.
    /// </summary>
    public sealed class HttpAnswer
    {
        public bool Responded { get; set; }
        public int Status { get; set; }
        public long ContentLength { get; set; }
        public string Error { get; set; }

        public static HttpAnswer Response(int status, long contentLength)
        {
            return new HttpAnswer { Responded = true, Status = status, ContentLength = contentLength };
        }

        public static HttpAnswer Failure(string error)
        {
            // ContentLength -1 on failure follows the convention for an unknown length.
            return new HttpAnswer { Responded = false, Error = error, ContentLength = -1L };
        }

        /// <summary>A 403 without a body counts as blocked, not as the server answering.</summary>
        public bool ReachedServer
        {
            // For example a 403 with length 0 or -1 counts as not reaching the server, while a 403
            // with length 512 or a 404 does.
            get { return Responded && !(Status == 403 && ContentLength <= 0L); }
        }

        public override string ToString()
        {
            if (!Responded)
            {
                return string.Format("failed ({0})", Error);
            }
            return string.Format("HTTP {0} len={1}", Status, ContentLength);
        }
    }

    /// <summary>
    /// The result of one outcome probe.
    /// </summary>
    public sealed class BlockerProbeResult
    {
        /// <summary>
        /// False when the control request could not reach the server, so no bait was judged
        /// and nothing counts as blocked.
        /// </summary>
        public bool Conclusive { get; internal set; }
        public string InconclusiveReason { get; internal set; }
        public IList<KeyValuePair<BlockerBait, eBaitVerdict>> Verdicts { get; private set; }

        internal BlockerProbeResult()
        {
            Verdicts = new List<KeyValuePair<BlockerBait, eBaitVerdict>>();
        }

        public bool AnyBlocked
        {
            // An inconclusive result never reports blocking, even though its verdict list is empty
            // anyway.
            get { return Conclusive && Verdicts.Any(v => IsBlocked(v.Value)); }
        }
        public bool AdsBlocked { get { return BlockedOf(eBaitKind.Ads); } }
        public bool TelemetryBlocked { get { return BlockedOf(eBaitKind.Telemetry); } }

        public eBaitVerdict VerdictFor(string baitId)
        {
            foreach (KeyValuePair<BlockerBait, eBaitVerdict> entry in Verdicts)
            {
                if (entry.Key.Id == baitId)
                {
                    return entry.Value;
                }
            }
            return eBaitVerdict.Unknown;
        }

        /// <summary>
        /// Which blocking layers answered the baits, comma-joined.
        /// </summary>
        public string Layers
        {
            get
            {
                List<string> layers = new List<string>();
                // Fixed order, so the field is stable: a DNS and proxy block gives "dns,proxy"
                // whatever the bait order.
                foreach (eBaitVerdict layer in new eBaitVerdict[]
                {
                    eBaitVerdict.Dns, eBaitVerdict.Hosts, eBaitVerdict.Network, eBaitVerdict.Proxy
                })
                {
                    if (Verdicts.Any(v => v.Value == layer))
                    {
                        layers.Add(VerdictValue(layer));
                    }
                }
                return string.Join(",", layers);
            }
        }

        /// <summary>
        /// One analytics event per probe, carrying the summary and every bait's verdict.
        /// </summary>
        public IDictionary<string, string> ToAnalyticsExtras(string product, string proxyKind)
        {
            Dictionary<string, string> extras = new Dictionary<string, string>
            {
                { LocalAdBlockerDetector.kExtraProduct, product ?? "unknown" },
                { LocalAdBlockerDetector.kExtraSource, "probe" },
                { "layers", Layers },
                { "ads", AdsBlocked ? "1" : "0" },
                { "telemetry", TelemetryBlocked ? "1" : "0" },
                { "proxy", proxyKind ?? "unknown" },
            };
            foreach (KeyValuePair<BlockerBait, eBaitVerdict> entry in Verdicts)
            {
                // Bait ids become keys beside the summary keys, so an id such as "ads" or "proxy"
                // would overwrite that summary field.
                extras[entry.Key.Id] = VerdictValue(entry.Value);
            }
            return extras;
        }

        public override string ToString()
        {
            if (!Conclusive)
            {
                return "inconclusive - " + InconclusiveReason;
            }
            return string.Join(" ", Verdicts.Select(v =>
                string.Format("{0} [{1}]", v.Key.Id, VerdictValue(v.Value))));
        }

        public static bool IsBlocked(eBaitVerdict verdict)
        {
            return verdict == eBaitVerdict.Dns
                || verdict == eBaitVerdict.Hosts
                || verdict == eBaitVerdict.Network
                || verdict == eBaitVerdict.Proxy;
        }

        public static string VerdictValue(eBaitVerdict verdict)
        {
            return verdict.ToString().ToLowerInvariant();
        }

        private bool BlockedOf(eBaitKind kind)
        {
            return Conclusive && Verdicts.Any(v => v.Key.Kind == kind && IsBlocked(v.Value));
        }
    }

    /// <summary>
    /// Probes whether ad and telemetry requests from this machine are blocked, and at which
    /// layer.
    /// </summary>
    public static class BlockerOutcomeProbe
    {
        /// <summary>First-party control URL; its answer decides whether the probe is believable.</summary>
        public const string kControlUrl = "https://content.ixnevia.com/";

        /// <summary>
        /// Runs the probe on this machine with the built-in baits.
        /// </summary>
        public static BlockerProbeResult RunOnThisMachine(SystemProxySettings proxy)
        {
            // Baits is passed both as the list to judge and to the network, which limits its
            // hosts-file read to those hosts.
            return Run(Baits, kControlUrl, new MachineBlockerProbeNetwork(Baits), IsProxyConfigured(proxy));
        }

        /// <summary>
        /// The probe itself, against an <see cref="IBlockerProbeNetwork"/>.
        /// </summary>
        public static BlockerProbeResult Run(
            IList<BlockerBait> baits, string controlUrl, IBlockerProbeNetwork network, bool proxyConfigured)
        {
            BlockerProbeResult result = new BlockerProbeResult();

            string controlHost = new Uri(controlUrl).Host;
            eDnsOutcome control = network.Resolve(controlHost);
            // Both DNS and HTTP for the first-party control must succeed before any bait is
            // judged, so a machine that is simply offline is not reported as blocking.
            if (control != eDnsOutcome.Resolved)
            {
                // Without a resolving first party every bait would look blocked.
                result.InconclusiveReason = "control dns " + control;
                return result;
            }
            HttpAnswer controlAnswer = network.Head(controlUrl, false);
            if (!controlAnswer.ReachedServer)
            {
                result.InconclusiveReason = "control " + controlAnswer;
                return result;
            }

            // Set only after the control passes; early returns leave Conclusive false and Verdicts
            // empty.
            result.Conclusive = true;
            foreach (BlockerBait bait in baits)
            {
                result.Verdicts.Add(
                    new KeyValuePair<BlockerBait, eBaitVerdict>(
                        bait, Judge(bait, network, proxyConfigured)));
            }
            return result;
        }

        /// <summary>
        /// The per-bait chain: the name must resolve; the URL must then reach the server
        /// directly; and, only when a proxy is configured, the same request through the system
        /// proxy tells a blocking proxy apart.
        /// </summary>
        private static eBaitVerdict Judge(
            BlockerBait bait, IBlockerProbeNetwork network, bool proxyConfigured)
        {
            eDnsOutcome dns = network.Resolve(bait.Host);
            // A missing or sinkholed name is put down to the hosts file if that file maps the
            // host, otherwise to DNS.
            if (dns == eDnsOutcome.NotFound || dns == eDnsOutcome.Sinkholed)
            {
                return network.HostsFileMaps(bait.Host) ? eBaitVerdict.Hosts : eBaitVerdict.Dns;
            }
            // A DNS timeout or error gives Unknown, which IsBlocked does not count as blocking.
            if (dns == eDnsOutcome.Failed)
            {
                return eBaitVerdict.Unknown;
            }

            // The direct request has the proxy turned off, so a failure here points at the network
            // rather than a proxy.
            if (!network.Head(bait.Url, false).ReachedServer)
            {
                return eBaitVerdict.Network;
            }
            // The proxy request runs only after the direct one succeeds, so Proxy means the direct
            // path worked and only the proxied one failed.
            if (proxyConfigured && !network.Head(bait.Url, true).ReachedServer)
            {
                return eBaitVerdict.Proxy;
            }
            return eBaitVerdict.Ok;
        }

        /// <summary>Whether any proxy is configured - by PAC or by manual proxy.</summary>
        public static bool IsProxyConfigured(SystemProxySettings proxy)
        {
            return proxy != null
                && (proxy.AutoConfigKind != eProxyEndpointKind.None
                    || proxy.ProxyServerKind != eProxyEndpointKind.None);
        }

        /// <summary>Lowercase wire value for the proxy endpoint classification.</summary>
        public static string ProxyKindValue(SystemProxySettings proxy)
        {
            if (proxy == null)
            {
                return "unknown";
            }
            // Priority order: a loopback endpoint on either setting wins over private, then
            // external, then unknown.
            eProxyEndpointKind[] endpointKinds =
            {
                eProxyEndpointKind.Loopback, eProxyEndpointKind.Private,
                eProxyEndpointKind.External, eProxyEndpointKind.Unknown
            };
            foreach (eProxyEndpointKind kind in endpointKinds)
            {
                if (proxy.AutoConfigKind == kind || proxy.ProxyServerKind == kind)
                {
                    return kind.ToString().ToLowerInvariant();
                }
            }
            return "none";
        }

        /// <summary>
        /// Whether a DNS answer is a sinkhole rather than the real host: missing, unspecified,
        /// loopback, a v4-mapped address of those kinds, or a private address.
        /// </summary>
        public static bool IsSinkholeAddress(IPAddress address)
        {
            if (address == null)
            {
                return true;
            }
            if (address.Equals(IPAddress.Any)
                || address.Equals(IPAddress.IPv6Any)
                || IPAddress.IsLoopback(address))
            {
                return true;
            }
            if (address.IsIPv4MappedToIPv6)
            {
                return IsSinkholeAddress(address.MapToIPv4());
            }
            eProxyEndpointKind kind = SystemProxySettings.ClassifyHost(address.ToString());
            return kind == eProxyEndpointKind.Loopback || kind == eProxyEndpointKind.Private;
        }

        /// <summary>
        /// How one resolved name looks: `NotFound` for no addresses, `Sinkholed` when every
        /// address is a sinkhole, `Resolved` otherwise.
        /// </summary>
        public static eDnsOutcome ClassifyAddresses(IList<IPAddress> addresses)
        {
            if (addresses == null || addresses.Count == 0)
            {
                return eDnsOutcome.NotFound;
            }
            // A single real address makes the name Resolved; mixed answers are not counted as
            // sinkholed.
            return addresses.All(IsSinkholeAddress) ? eDnsOutcome.Sinkholed : eDnsOutcome.Resolved;
        }

        /// <summary>
        /// The baits the probe fires.
        /// </summary>
        public static readonly IList<BlockerBait> Baits = Array.AsReadOnly(new BlockerBait[]
        {
            new BlockerBait("gpt", "https://securepubads.g.doubleclick.net/tag/js/gpt.js", eBaitKind.Ads),
            new BlockerBait("apstag", "https://c.amazon-adsystem.com/aax2/apstag.js", eBaitKind.Ads),
            new BlockerBait("analyticsnew", "https://analyticsnew.ixnevia.com/", eBaitKind.Telemetry),
            new BlockerBait("tracking", "https://tracking.ixnevia.com/", eBaitKind.Telemetry),
        });
    }

    /// <summary>
    /// The real network for the bait probe; the hosts file is read once per instance.
    /// </summary>
    internal sealed class MachineBlockerProbeNetwork : IBlockerProbeNetwork
    {
        private static readonly TimeSpan kTimeout = TimeSpan.FromSeconds(5);

        private readonly IList<BlockerBait> _baits;
        private HashSet<string> _hostsFileNames;

        public MachineBlockerProbeNetwork(IList<BlockerBait> baits)
        {
            _baits = baits;
        }

        public eDnsOutcome Resolve(string host)
        {
            try
            {
                System.Threading.Tasks.Task<IPAddress[]> lookup = Dns.GetHostAddressesAsync(host);
                // Wait does not stop the lookup, which may go on running after Failed is returned.
                if (!lookup.Wait(kTimeout))
                {
                    // The same timeout `Head` uses - a hung resolver is "could not decide".
                    return eDnsOutcome.Failed;
                }
                return BlockerOutcomeProbe.ClassifyAddresses(lookup.Result);
            }
            catch (AggregateException aggregate)
            {
                // Only host-not-found and no-data mean the name does not exist; other socket
                // errors mean the resolver could not decide.
                SocketException socketError = aggregate.InnerException as SocketException;
                if (socketError != null
                    && (socketError.SocketErrorCode == SocketError.HostNotFound
                        || socketError.SocketErrorCode == SocketError.NoData))
                {
                    return eDnsOutcome.NotFound;
                }
                return eDnsOutcome.Failed;
            }
            catch (Exception)
            {
                return eDnsOutcome.Failed;
            }
        }

        public HttpAnswer Head(string url, bool viaSystemProxy)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                request.Timeout = (int)kTimeout.TotalMilliseconds;
                request.ReadWriteTimeout = (int)kTimeout.TotalMilliseconds;
                // Redirects are not followed, so a 3xx counts as the server answering.
                request.AllowAutoRedirect = false;
                request.KeepAlive = false;
                if (!viaSystemProxy)
                {
                    // A null Proxy forces a direct connection; leaving it unset uses the system
                    // proxy.
                    request.Proxy = null;
                }
                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        return HttpAnswer.Response((int)response.StatusCode, response.ContentLength);
                    }
                }
                catch (WebException failure)
                {
                    // Error statuses still carry a response, which is kept so a bodiless 403 can
                    // be treated as blocked.
                    HttpWebResponse response = failure.Response as HttpWebResponse;
                    if (response == null)
                    {
                        return HttpAnswer.Failure(failure.Status.ToString());
                    }
                    using (response)
                    {
                        return HttpAnswer.Response((int)response.StatusCode, response.ContentLength);
                    }
                }
            }
            catch (Exception failure)
            {
                return HttpAnswer.Failure(failure.GetType().Name);
            }
        }

        public bool HostsFileMaps(string host)
        {
            // The set is built lazily and not locked, so each instance assumes calls from one
            // thread.
            if (_hostsFileNames == null)
            {
                // One hosts-file read per probe, limited to the bait hosts.
                HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (HostsOverride entry in SystemHostsFile.ReadEntriesFor(
                    _baits.Select(b => b.Host).ToList()))
                {
                    names.Add(entry.Host);
                }
                _hostsFileNames = names;
            }
            return _hostsFileNames.Contains(host);
        }
    }
}
