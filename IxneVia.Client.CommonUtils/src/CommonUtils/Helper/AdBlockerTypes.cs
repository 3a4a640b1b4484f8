namespace IxneVia.Client.CommonUtils.Helper
{
    /// <summary>
    /// Which certificate store holds a product's root CA; Machine wins when both do.
    /// </summary>
    public enum eRootCaLocation
    {
        None,
        User,
        Machine
    }

    /// <summary>
    /// What a bait URL stands for.
    /// </summary>
    public enum eBaitKind
    {
        Ads,
        Telemetry
    }

    /// <summary>
    /// How a bait fared: Ok, blocked at one layer (Dns, Hosts, Network, Proxy), or Unknown.
    /// </summary>
    public enum eBaitVerdict
    {
        Unknown,
        Ok,
        Dns,
        Hosts,
        Network,
        Proxy
    }

    /// <summary>
    /// How a name resolved.
    /// </summary>
    public enum eDnsOutcome
    {
        Resolved,
        NotFound,
        Sinkholed,
        Failed
    }

    /// <summary>
    /// Where a proxy setting points: nowhere, at this machine, at the local network, outside, or
    /// at a name that cannot be placed.
    /// </summary>
    public enum eProxyEndpointKind
    {
        None,
        Loopback,
        Private,
        External,
        Unknown
    }

    /// <summary>
    /// The machine state the ad-blocker detector reads.
    /// </summary>
    public interface ILocalAdBlockerEnvironment
    {
        string AutoConfigUrl { get; }
        eRootCaLocation FindRootCa(string commonName);
        string GetRunValue(string name);
        bool LocalAppDataFileExists(string relativePath);
    }

    /// <summary>
    /// The network calls the blocker probe makes.
    /// </summary>
    public interface IBlockerProbeNetwork
    {
        eDnsOutcome Resolve(string host);
        HttpAnswer Head(string url, bool viaSystemProxy);
        bool HostsFileMaps(string host);
    }
}
