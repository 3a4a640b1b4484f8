/*
 * Static web helpers that open a URL through the operating system and look up a host's IPv4
 * addresses over a public DNS-over-HTTPS JSON endpoint. A third helper sends a GET through
 * IIxneviaAPIService and accepts a certificate whose only error is a name mismatch for the
 * requested host. That helper swaps the process-wide ServicePointManager validation callback. Its
 * calls are therefore serialized on _certCallbackLock, and the previous callback is restored when
 * the request object is disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;

namespace IxneVia.Client.CommonUtils.Web
{
    public static class WebUtils
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();
        private static readonly object _certCallbackLock = new object();
        /// <summary>
        /// Ready-made header set that asks servers for gzip-compressed responses.
        /// </summary>
        public static readonly IDictionary<string, string> kAcceptEncodingHeaders = new Dictionary<string, string>() { { "Accept-Encoding", "gzip" } };
        
        public static bool OpenUrlInDefaultBrowser(string url)
        {
            try
            {
                // The shell's association for the URL chooses the program; failures are logged and
                // reported as false.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to open default browser with url " + url, ex);
                return false;
            }
            return true;
        }

        public static List<string> GetAlternateHostIPs(string host)
        {
            try
            {
                // type=A limits answers to IPv4 records; the host is appended without escaping.
                var webRequest = WebRequest.Create("https://1.1.1.1/dns-query?name=" + host + "&type=A") as HttpWebRequest;
                webRequest.Accept = "application/dns-json";
                
                string response;
                using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    switch (webResponse.StatusCode)
                    {
                        case HttpStatusCode.OK:
                        case HttpStatusCode.NoContent:
                            {
                                using (var stream = new StreamReader(webResponse.GetResponseStream()))
                                {
                                    response = stream.ReadToEnd();
                                }
                            }
                            break;
                        // GetResponse already throws on error statuses, so this rejects the
                        // remaining success codes, such as 201; the throw lands in the catch and
                        // yields null.
                        default:
                            throw new Exception("Invalid status code received");
                    }
                }

                var deserialized = JsonUtils.Deserialize<DnsQueryResponse>(response, false, false);

                var servedHostsIPs = new List<string>();

                foreach (DnsQueryResponse.HostInfo information in deserialized.Answer)
                {
                    // Each answer's Data is added in the order the response lists it.
                    servedHostsIPs.Add(information.Data);
                }

                return servedHostsIPs;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // Any failure returns null rather than an empty list, so callers must check for
                // null.
                return null;
            }
        }

        private class OWApiCertificatelessRequest : IDisposable
        {
            private readonly IIxneviaAPIService _service;

            private Uri _requestUri;

            private RemoteCertificateValidationCallback _previousCallback;

            public OWApiCertificatelessRequest(IIxneviaAPIService service)
            {
                this._service = service ?? throw new ArgumentNullException("service");
            }

            public JObject Perform(Uri uri, IDictionary<string, string> customHeaders = null)
            {
                this._requestUri = uri;
                // The current callback is kept so that Dispose can put it back and CertCallback
                // can defer to it.
                this._previousCallback = ServicePointManager.ServerCertificateValidationCallback;
                ServicePointManager.ServerCertificateValidationCallback = CertCallback;
                return this._service.ActualSend(uri.AbsoluteUri, new JObject(), APIMethod.Get, 5000, false, null, false, customHeaders);
            }

            private bool CertCallback(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
            {
                // Requests to other hosts go to the saved callback when there is one; with none
                // saved, they fall through to the checks below.
                if (this._previousCallback != null && !((sender as HttpWebRequest)?.Address.Host == this._requestUri.Host))
                    return this._previousCallback(sender, cert, chain, errors);

                if (errors == SslPolicyErrors.None)
                    return true;

                // Only a lone name mismatch is tolerated; a combined value such as
                // RemoteCertificateNameMismatch with RemoteCertificateChainErrors does not equal
                // it and is rejected.
                if (errors != SslPolicyErrors.RemoteCertificateNameMismatch)
                    return false;

                try
                {
                    HttpWebRequest request = sender as HttpWebRequest;

                    // A sender that is not an HttpWebRequest makes this throw, which falls through
                    // to false.
                    return request.Address.Host == this._requestUri.Host;
                }
                catch { }

                return false;
            }

            public void Dispose()
            {
                ServicePointManager.ServerCertificateValidationCallback = this._previousCallback;
            }
        }

        public static JObject PerformOWApiCertificatelessRequest(IIxneviaAPIService service, Uri uri, IDictionary<string, string> customHeaders = null)
        {
            try
            {
                // The lock spans install, send and restore, so concurrent calls cannot capture
                // each other's callback as the previous one.
                lock (_certCallbackLock)
                {
                    using (var request = new OWApiCertificatelessRequest(service))
                    {
                        return request.Perform(uri, customHeaders);
                    }
                }
            }
            catch
            {
                // Any failure, in the send or in the callback swap, returns null.
                return null;
            }
        }
    }
}
