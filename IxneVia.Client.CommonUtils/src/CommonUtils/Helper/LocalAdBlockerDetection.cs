/*
 * Checks this machine for known local ad-filtering products and shapes what it finds into
 * analytics extras. For each signature there are four independent checks: a root CA in the machine
 * or user store, a loopback PAC URL on the product's path, an HKCU Run value carrying the
 * product's marker, and a marker file under local app data. Detect feeds each signature through
 * Evaluate against an ILocalAdBlockerEnvironment and keeps only the results with at least one
 * signal. MachineAdBlockerEnvironment reads the real certificate stores, proxy settings, registry
 * and file system. Separately, the injection latch maps an observed host to a signature and lets
 * each product/app pair through once, through one process-wide instance.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace IxneVia.Client.CommonUtils.Helper
{
    /// <summary>
    /// One local ad-blocking product found on this machine. Any single signal (root CA, active
    /// PAC, autostart or app-data file) is enough for it to count as detected.
    /// </summary>
    public sealed class LocalAdBlockerDetection
    {
        public LocalAdBlockerSignature Signature { get; private set; }
        public eRootCaLocation RootCa { get; private set; }
        public bool PacActive { get; private set; }
        public bool Autostart { get; private set; }
        public bool AppData { get; private set; }

        /// <summary>
        /// Detect depends on this to drop signatures for which no signal fired.
        /// </summary>
        public bool IsDetected
        {
            get { return RootCa != eRootCaLocation.None || PacActive || Autostart || AppData; }
        }

        internal LocalAdBlockerDetection(
            LocalAdBlockerSignature signature, eRootCaLocation rootCa,
            bool pacActive, bool autostart, bool appData)
        {
            Signature = signature;
            RootCa = rootCa;
            PacActive = pacActive;
            Autostart = autostart;
            AppData = appData;
        }

        /// <summary>
        /// Analytics extras for a detection made at startup.
        /// </summary>
        public IDictionary<string, string> ToAnalyticsExtras()
        {
            // The literal "source" key and "startup" value equal kExtraSource and kSourceStartup,
            // so startup, probe and injection events all share the same key names.
            return new Dictionary<string, string>
            {
                { LocalAdBlockerDetector.ProductExtra, Signature.Product },
                { "source", "startup" },
                { "ca", RootCaValue(RootCa) },
                { "pac", PacActive ? "1" : "0" },
                { "autostart", Autostart ? "1" : "0" },
                { "app_data", AppData ? "1" : "0" },
            };
        }

        public override string ToString()
        {
            return string.Format("[{0}] ca [{1}] pac [{2}] autostart [{3}] app data [{4}]",
                Signature.Product, RootCaValue(RootCa), PacActive, Autostart, AppData);
        }

        /// <summary>
        /// Only User and Machine map to their own names; None and any other value yield "none".
        /// </summary>
        private static string RootCaValue(eRootCaLocation location)
        {
            switch (location)
            {
                case eRootCaLocation.User: return "user";
                case eRootCaLocation.Machine: return "machine";
                default: return "none";
            }
        }
    }

    /// <summary>
    /// Evaluates the machine against the known-product list, through an
    /// <see cref="ILocalAdBlockerEnvironment"/>.
    /// </summary>
    public static class LocalAdBlockerDetector
    {
        /// <summary>
        /// kExtraProduct and ProductExtra hold the same string, so extras built with either key
        /// land in the same "product" field.
        /// </summary>
        internal const string kExtraProduct = "product";
        internal const string kExtraSource = "source";
        public const string ProductExtra = "product";
        internal const string kSourceStartup = "startup";
        internal const string kSourceInjection = "injection";

        /// <summary>Evaluates the real machine.</summary>
        public static IList<LocalAdBlockerDetection> DetectOnThisMachine()
        {
            return Detect(LocalAdBlockerSignature.Known, new MachineAdBlockerEnvironment());
        }

        /// <summary>
        /// Results keep the order of the signatures passed in; when nothing is found the list is
        /// empty, not null.
        /// </summary>
        public static IList<LocalAdBlockerDetection> Detect(
            IEnumerable<LocalAdBlockerSignature> signatures, ILocalAdBlockerEnvironment environment)
        {
            List<LocalAdBlockerDetection> detections = new List<LocalAdBlockerDetection>();
            foreach (LocalAdBlockerSignature signature in signatures)
            {
                LocalAdBlockerDetection detection = Evaluate(signature, environment);
                if (detection.IsDetected)
                {
                    detections.Add(detection);
                }
            }
            return detections;
        }

        public static LocalAdBlockerDetection Evaluate(
            LocalAdBlockerSignature signature, ILocalAdBlockerEnvironment environment)
        {
            // A signature without a CA common name never touches the certificate stores and keeps
            // None.
            eRootCaLocation rootCa = eRootCaLocation.None;
            if (!string.IsNullOrEmpty(signature.RootCaCommonName))
            {
                rootCa = environment.FindRootCa(signature.RootCaCommonName);
            }

            // Always evaluated; IsSignaturePacUrl itself returns false when the signature has no
            // PacPath or the system has no PAC URL.
            bool pacActive = IsSignaturePacUrl(environment.AutoConfigUrl, signature);

            bool autostart = false;
            // Without a Run value name the registry is not read and autostart stays false.
            if (!string.IsNullOrEmpty(signature.RunValueName))
            {
                autostart = IsSignatureRunValue(
                    environment.GetRunValue(signature.RunValueName), signature);
            }

            bool appData = false;
            // Stops at the first marker file that exists; the constructor turns a null list into
            // an empty one, so no markers means appData stays false.
            foreach (string marker in signature.LocalAppDataMarkers)
            {
                if (environment.LocalAppDataFileExists(marker))
                {
                    appData = true;
                    break;
                }
            }

            return new LocalAdBlockerDetection(signature, rootCa, pacActive, autostart, appData);
        }

        /// <summary>
        /// The PAC URL the product serves: a loopback host, on the product's path, with the
        /// product's query key when it has one.
        /// </summary>
        public static bool IsSignaturePacUrl(string autoConfigUrl, LocalAdBlockerSignature signature)
        {
            // A blank PAC URL, or a signature without a PAC path, can never match.
            if (string.IsNullOrWhiteSpace(autoConfigUrl) || string.IsNullOrEmpty(signature.PacPath))
            {
                return false;
            }
            try
            {
                Uri uri;
                // Surrounding whitespace is trimmed before parsing; a relative or malformed URL is
                // not a match.
                if (!Uri.TryCreate(autoConfigUrl.Trim(), UriKind.Absolute, out uri))
                {
                    return false;
                }
                // Only a PAC served from a loopback host counts, as judged by
                // SystemProxySettings.ClassifyHost.
                if (SystemProxySettings.ClassifyHost(uri.Host) != eProxyEndpointKind.Loopback)
                {
                    return false;
                }
                if (!string.Equals(uri.AbsolutePath, signature.PacPath, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(signature.PacQueryKey))
                {
                    return true;
                }
                // Adding "=" makes the key match a whole parameter name. With key "v", the query
                // "?v=3&x=1" becomes the pairs "v=3" and "x=1", and "v=3" matches. A pair "vv=1"
                // does not match, and neither does a bare "v" with no "=".
                string wantedKey = signature.PacQueryKey + "=";
                string[] pairs = uri.Query.TrimStart('?').Split(new char[] { '&' });
                foreach (string pair in pairs)
                {
                    if (pair.StartsWith(wantedKey, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                // Any exception while parsing or classifying counts as no match rather than
                // escaping to Evaluate.
                return false;
            }
        }

        /// <summary>
        /// The Run value must still point at the product's own launcher - a stale value that
        /// does not carry the marker is not a running autostart.
        /// </summary>
        public static bool IsSignatureRunValue(string runValue, LocalAdBlockerSignature signature)
        {
            if (string.IsNullOrEmpty(runValue))
            {
                // A missing or empty Run value means no autostart, whatever the marker is.
                return false;
            }
            if (string.IsNullOrEmpty(signature.RunValueMarker))
            {
                // A signature without a marker accepts any non-empty Run value.
                return true;
            }
            // The marker may appear anywhere in the command line, in any letter case.
            return runValue.IndexOf(signature.RunValueMarker, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static IDictionary<string, string> InjectionAnalyticsExtras(
            LocalAdBlockerSignature signature, string appId, bool isIxneviaBrowser)
        {
            // A null appId is sent as an empty string, so the dictionary never holds a null value.
            return new Dictionary<string, string>
            {
                { ProductExtra, signature.Product },
                { kExtraSource, kSourceInjection },
                { "app", appId ?? string.Empty },
                { "ow_browser", isIxneviaBrowser ? "1" : "0" },
            };
        }
    }

    /// <summary>
    /// Matches injection hosts against the known products and lets each product/app pair
    /// through once per run, up to a fixed number of reports.
    /// </summary>
    public sealed class LocalAdBlockerInjectionLatch
    {
        /// <summary>
        /// The cap counts distinct product/app pairs. Once 64 are stored, even a pair not seen
        /// before is no longer reported.
        /// </summary>
        private const int kMaxReported = 64;

        private readonly IList<LocalAdBlockerSignature> _signatures;
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, byte> _reported =
            new System.Collections.Concurrent.ConcurrentDictionary<string, byte>(StringComparer.OrdinalIgnoreCase);

        public LocalAdBlockerInjectionLatch(IList<LocalAdBlockerSignature> signatures)
        {
            // A null signature list becomes empty, so TryObserve then always returns false.
            _signatures = signatures ?? new LocalAdBlockerSignature[0];
        }

        /// <returns>true when this product/app pair should be translated into an event.</returns>
        public bool TryObserve(string host, string appId, out LocalAdBlockerSignature signature)
        {
            signature = null;
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }
            LocalAdBlockerSignature match = null;
            // The first signature whose InjectionHost equals the host, ignoring case, wins;
            // signatures without an injection host are skipped.
            for (int i = 0; i < _signatures.Count; i++)
            {
                string injectionHost = _signatures[i].InjectionHost;
                if (injectionHost != null
                    && string.Equals(host, injectionHost, StringComparison.OrdinalIgnoreCase))
                {
                    match = _signatures[i];
                    break;
                }
            }
            if (match == null || _reported.Count >= kMaxReported)
            {
                return false;
            }
            // Racing apps may both pass the check above; the dictionary settles it to one.
            if (!_reported.TryAdd(match.Product + "|" + (appId ?? string.Empty), 0))
            {
                return false;
            }
            signature = match;
            return true;
        }

        /// <summary>
        /// Built over LocalAdBlockerSignature.Known, so the reported-pair set and its cap are
        /// shared by every caller in the process.
        /// </summary>
        public static readonly LocalAdBlockerInjectionLatch Shared =
            new LocalAdBlockerInjectionLatch(LocalAdBlockerSignature.Known);
    }

    /// <summary>
    /// Reads the machine's proxy/certificate/startup/app-data state.
    /// </summary>
    internal sealed class MachineAdBlockerEnvironment : ILocalAdBlockerEnvironment
    {
        /// <summary>
        /// Relative path under HKEY_CURRENT_USER; GetRunValue reads only the current user's Run
        /// entries.
        /// </summary>
        private const string kRunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public string AutoConfigUrl
        {
            // Reads the system proxy settings afresh on each access; nothing is cached.
            get { return SystemProxySettings.Read().AutoConfigUrl; }
        }

        public eRootCaLocation FindRootCa(string commonName)
        {
            // The machine store is checked first, so a CA installed in both stores reports
            // Machine.
            if (StoreHas(StoreLocation.LocalMachine, commonName))
            {
                return eRootCaLocation.Machine;
            }
            if (StoreHas(StoreLocation.CurrentUser, commonName))
            {
                return eRootCaLocation.User;
            }
            return eRootCaLocation.None;
        }

        private static bool StoreHas(StoreLocation location, string commonName)
        {
            try
            {
                using (X509Store store = new X509Store(StoreName.Root, location))
                {
                    // OpenExistingOnly does not create a store that is missing; the resulting
                    // exception is caught below and counts as not found.
                    store.Open(OpenFlags.OpenExistingOnly);
                    // Each enumeration of Certificates returns fresh certificate objects, so the
                    // finally block disposes this one collection, also after an early return.
                    X509Certificate2Collection certificates = store.Certificates;
                    try
                    {
                        foreach (X509Certificate2 certificate in certificates)
                        {
                            // NameInfo reads straight out of the cert bytes - no chain is built.
                            if (string.Equals(
                                certificate.GetNameInfo(X509NameType.SimpleName, false),
                                commonName, StringComparison.Ordinal))
                            {
                                return true;
                            }
                        }
                    }
                    finally
                    {
                        foreach (X509Certificate2 certificate in certificates)
                        {
                            certificate.Dispose();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A store that cannot be opened counts as not holding the certificate.
            }
            return false;
        }

        public string GetRunValue(string name)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key =
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(kRunKey, false))
                {
                    // A missing key gives null, and so does a value that is not a string, through
                    // the "as" cast.
                    return key == null ? null : key.GetValue(name) as string;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool LocalAppDataFileExists(string relativePath)
        {
            try
            {
                string localAppData = Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData);
                // If the local app data folder cannot be resolved, the check is false rather than
                // probing a path relative to the working directory.
                return !string.IsNullOrEmpty(localAppData)
                    && System.IO.File.Exists(System.IO.Path.Combine(localAppData, relativePath));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
