using System;
using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.Helper
{
    /// <summary>
    /// The markers that identify one local ad-filtering product.
    /// </summary>
    public sealed class LocalAdBlockerSignature
    {
        /// <summary>Analytics `product` value.</summary>
        public string Product { get; private set; }
        /// <summary>Root CA Common Name carried by the product's installer.</summary>
        public string RootCaCommonName { get; private set; }
        /// <summary>PAC serving path.</summary>
        public string PacPath { get; private set; }
        /// <summary>Product identity inside the PAC query.</summary>
        public string PacQueryKey { get; private set; }
        /// <summary>HKCU Run value name, null when the product has no autostart.</summary>
        public string RunValueName { get; private set; }
        /// <summary>Substring the Run value must contain.</summary>
        public string RunValueMarker { get; private set; }
        /// <summary>Files under %LOCALAPPDATA% that mark an install.</summary>
        public IList<string> LocalAppDataMarkers { get; private set; }
        /// <summary>Host that identifies the product's injection.</summary>
        public string InjectionHost { get; private set; }

        public LocalAdBlockerSignature(
            string product, string rootCaCommonName, string pacPath, string pacQueryKey,
            string runValueName, string runValueMarker,
            IList<string> localAppDataMarkers, string injectionHost)
        {
            if (string.IsNullOrEmpty(product))
            {
                // An empty product is rejected because it becomes the analytics product value and
                // part of the latch key.
                throw new ArgumentNullException("product");
            }
            Product = product;
            RootCaCommonName = rootCaCommonName;
            PacPath = pacPath;
            PacQueryKey = pacQueryKey;
            RunValueName = runValueName;
            RunValueMarker = runValueMarker;
            // Null markers become an empty list so Evaluate can loop over them without a null
            // check.
            LocalAppDataMarkers = localAppDataMarkers ?? new string[0];
            InjectionHost = injectionHost;
        }

        /// <summary>
        /// One signature for product "zen": PAC /proxy.pac with query key "v", Run value "Zen"
        /// containing "--start", two app-data marker files and an injection host.
        /// </summary>
        public static readonly LocalAdBlockerSignature Zen = new LocalAdBlockerSignature(
            "zen",
            "Zen Personal CA",
            "/proxy.pac",
            "v",
            "Zen",
            "--start",
            new string[] { @"Zen\Certs\rootCA.pem", @"Zen\Config\config.json" },
            "local.irbis.sh");

        /// <summary>
        /// Read-only so the shared list of known products cannot be changed through the static
        /// field.
        /// </summary>
        public static readonly IList<LocalAdBlockerSignature> Known =
            Array.AsReadOnly(new LocalAdBlockerSignature[] { Zen });
    }
}
