using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;

namespace IxneVia.Client.CommonUtils.Helper
{
    /// <summary>
    /// The current user's proxy settings (Internet Settings in the registry): the PAC URL and the
    /// manual proxy, each with where it points.
    /// </summary>
    public sealed class SystemProxySettings
    {
        private const string k_InternetSettingsKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

        public string AutoConfigUrl { get; private set; }
        public string ProxyServer { get; private set; }
        public eProxyEndpointKind AutoConfigKind { get; private set; }
        public eProxyEndpointKind ProxyServerKind { get; private set; }

        public static SystemProxySettings Read()
        {
            string autoConfigUrl = null;
            string proxyServer = null;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(k_InternetSettingsKey, false))
                {
                    if (key != null)
                    {
                        autoConfigUrl = key.GetValue("AutoConfigURL") as string;
                        object enabled = key.GetValue("ProxyEnable");
                        if (enabled != null && Convert.ToInt32(enabled) != 0)
                        {
                            proxyServer = key.GetValue("ProxyServer") as string;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return Create(autoConfigUrl, proxyServer);
        }

        /// <summary>
        /// Settings from their raw values; a manual proxy is "host:port" or
        /// "http=host:port;https=host:port" (the first entry is classified).
        /// </summary>
        public static SystemProxySettings Create(string i_AutoConfigUrl, string i_ProxyServer)
        {
            var settings = new SystemProxySettings { AutoConfigUrl = i_AutoConfigUrl, ProxyServer = i_ProxyServer };

            if (!string.IsNullOrWhiteSpace(i_AutoConfigUrl))
            {
                Uri uri;
                settings.AutoConfigKind = Uri.TryCreate(i_AutoConfigUrl.Trim(), UriKind.Absolute, out uri)
                    ? ClassifyHost(uri.Host)
                    : eProxyEndpointKind.Unknown;
            }

            if (!string.IsNullOrWhiteSpace(i_ProxyServer))
            {
                string entry = i_ProxyServer.Split(';')[0].Trim();
                int equals = entry.IndexOf('=');
                if (equals >= 0)
                {
                    entry = entry.Substring(equals + 1);
                }
                Uri uri;
                settings.ProxyServerKind = Uri.TryCreate(entry.Contains("://") ? entry : "http://" + entry, UriKind.Absolute, out uri)
                    ? ClassifyHost(uri.Host)
                    : eProxyEndpointKind.Unknown;
            }
            return settings;
        }

        /// <summary>
        /// None for no host; Loopback for localhost and loopback addresses; Private for the
        /// private, link-local and unique-local ranges; External for any other address; Unknown
        /// for a name that is not an address.
        /// </summary>
        public static eProxyEndpointKind ClassifyHost(string i_Host)
        {
            if (string.IsNullOrWhiteSpace(i_Host))
            {
                return eProxyEndpointKind.None;
            }

            string host = i_Host.Trim().Trim('[', ']');
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
            {
                return eProxyEndpointKind.Loopback;
            }

            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
            {
                return eProxyEndpointKind.Unknown;
            }
            if (address.IsIPv4MappedToIPv6)
            {
                address = address.MapToIPv4();
            }
            if (IPAddress.IsLoopback(address))
            {
                return eProxyEndpointKind.Loopback;
            }

            byte[] bytes = address.GetAddressBytes();
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                bool isPrivate = bytes[0] == 10
                    || (bytes[0] == 172 && bytes[1] >= 16 && bytes[1] <= 31)
                    || (bytes[0] == 192 && bytes[1] == 168)
                    || (bytes[0] == 169 && bytes[1] == 254);
                return isPrivate ? eProxyEndpointKind.Private : eProxyEndpointKind.External;
            }

            bool isPrivateV6 = (bytes[0] & 0xFE) == 0xFC || address.IsIPv6LinkLocal || address.IsIPv6SiteLocal;
            return isPrivateV6 ? eProxyEndpointKind.Private : eProxyEndpointKind.External;
        }
    }

    /// <summary>
    /// One line of the hosts file that maps a name to an address.
    /// </summary>
    public sealed class HostsOverride
    {
        public HostsOverride(string i_Address, string i_Host)
        {
            Address = i_Address;
            Host = i_Host;
        }

        public string Address { get; private set; }
        public string Host { get; private set; }
    }

    /// <summary>
    /// Reads the system hosts file.
    /// </summary>
    public static class SystemHostsFile
    {
        public static string HostsFilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers", "etc", "hosts");

        /// <summary>
        /// The entries that map one of the given names; none when the file cannot be read.
        /// </summary>
        public static IList<HostsOverride> ReadEntriesFor(IList<string> i_Hosts)
        {
            try
            {
                return ParseEntriesFor(File.ReadAllLines(HostsFilePath), i_Hosts);
            }
            catch (Exception)
            {
                return new List<HostsOverride>();
            }
        }

        /// <summary>
        /// "address name [name...]" lines; text after '#' is a comment.
        /// </summary>
        public static IList<HostsOverride> ParseEntriesFor(IEnumerable<string> i_Lines, IList<string> i_Hosts)
        {
            var wanted = new HashSet<string>(i_Hosts ?? new string[0], StringComparer.OrdinalIgnoreCase);
            var result = new List<HostsOverride>();
            foreach (string rawLine in i_Lines)
            {
                string line = rawLine;
                int comment = line.IndexOf('#');
                if (comment >= 0)
                {
                    line = line.Substring(0, comment);
                }

                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 1; i < parts.Length; i++)
                {
                    if (wanted.Contains(parts[i]))
                    {
                        result.Add(new HostsOverride(parts[0], parts[i]));
                    }
                }
            }
            return result;
        }
    }
}
