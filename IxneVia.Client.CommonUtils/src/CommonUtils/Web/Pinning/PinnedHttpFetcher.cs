/*
 * Performs bounded HTTP GETs through a client whose TLS callback applies either a caller-supplied
 * certificate check or the default rule, which rejects any policy error or a self-signed leaf. The
 * constructor builds one HttpClient with redirects disabled and an optional system proxy.
 * FetchAsync sends each request, caps the body through ReadBoundedAsync and maps each result or
 * exception to a PinnedFetchResult. When the callback rejects a chain, it stores the issuer in the
 * request's Properties, and the catch blocks in FetchAsync read it back with TakeRejectedIssuer to
 * report CertificateRejected instead of a timeout or connection error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.Web.Pinning
{
    public sealed class PinnedHttpFetcher
    {
        public const int kDefaultTimeoutMs = 10000;
        public const int kDefaultMaxBytes = 8 * 1024 * 1024;
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        /// <summary>
        /// Property key that links a rejection inside the TLS callback to the catch blocks of
        /// FetchAsync for the same request.
        /// </summary>
        private const string kRejectedIssuerKey = "ow.pinned.rejected.issuer";

        private readonly HttpClient _client;
        private readonly int _maxBytes;
        private readonly bool _useSystemProxy;

        public PinnedHttpFetcher(Func<X509Chain, X509Certificate2, SslPolicyErrors, bool> certificateValidator = null, int timeoutMs = kDefaultTimeoutMs, int maxBytes = kDefaultMaxBytes, bool useSystemProxy = false)
        {
            // A non-positive cap falls back to 8 MiB (8,388,608 bytes), and the timeout below
            // follows the same rule with 10 seconds.
            _maxBytes = maxBytes > 0 ? maxBytes : kDefaultMaxBytes;
            _useSystemProxy = useSystemProxy;

            var handler = new HttpClientHandler
            {
                UseProxy = useSystemProxy,
                AllowAutoRedirect = false,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };

            if (!useSystemProxy)
            {
                handler.Proxy = null;
            }
            else
            {
                // With the system proxy, the default network credentials are attached so that an
                // authenticating proxy can be passed.
                handler.Proxy = WebRequest.GetSystemWebProxy();
                handler.Proxy.Credentials = CredentialCache.DefaultCredentials;
            }

            handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) =>
            {
                // The custom validator, when given, is captured by this lambda and consulted on
                // every handshake this client makes.
                var verdict = Validate(chain, certificate, errors, certificateValidator, out var issuer);

                if (!verdict)
                {
                    s_Logger.LogWarning($"fetch rejected the certificate chain - via [{(useSystemProxy ? "system proxy" : "direct")}] url [{message?.RequestUri}] subject [{certificate?.Subject ?? "<none>"}] issuer [{issuer ?? "<unknown>"}] sslErrors [{errors}]");

                    // Recording the issuer on the request is best effort: any error here is
                    // swallowed and the verdict is still returned.
                    try
                    {
                        if (message != null)
                        {
                            // A rejection with no known issuer, such as one from the custom
                            // validator or from a null leaf, still stores "<unknown>", so
                            // FetchAsync still reports CertificateRejected.
                            message.Properties[kRejectedIssuerKey] = issuer ?? "<unknown>";
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (s_Logger.LogVerboseEnabled)
                {
                    s_Logger.LogVerbose($"fetch accepted the certificate chain - url [{message?.RequestUri}]");
                }

                return verdict;
            };

            // One client is built per instance and reused by every FetchAsync call, so the
            // validator, proxy mode and timeout are fixed at construction.
            _client = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromMilliseconds(timeoutMs > 0 ? timeoutMs : kDefaultTimeoutMs)
            };
        }

        /// <summary>
        /// Applies only the default rule and discards the issuer.
        /// </summary>
        public static bool Validate(X509Chain chain, X509Certificate2 leaf, SslPolicyErrors errors)
        {
            return Validate(chain, leaf, errors, null, out _);
        }

        public static bool Validate(X509Chain chain, X509Certificate2 leaf, SslPolicyErrors errors, Func<X509Chain, X509Certificate2, SslPolicyErrors, bool> certificateValidator, out string rejectedIssuer)
        {
            rejectedIssuer = null;

            try
            {
                // A custom validator replaces all of the checks below instead of adding to them,
                // and it leaves rejectedIssuer null.
                if (certificateValidator != null)
                {
                    return certificateValidator(chain, leaf, errors);
                }

                if (leaf == null)
                {
                    return false;
                }

                // Any policy error, such as a name mismatch or an untrusted chain, rejects the
                // certificate before the self-signed test runs.
                if (errors != SslPolicyErrors.None)
                {
                    rejectedIssuer = DescribeIssuer(chain, leaf);
                    return false;
                }

                // Reached only when the platform reported no errors, and a leaf whose subject and
                // issuer names match is still refused.
                if (IsSelfSigned(leaf))
                {
                    rejectedIssuer = DescribeIssuer(chain, leaf);
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                // Any exception, including one thrown by the custom validator, counts as a
                // rejection.
                return false;
            }
        }

        public static bool IsSelfSigned(X509Certificate2 certificate)
        {
            try
            {
                if (certificate == null)
                {
                    return false;
                }

                // Compares distinguished names case-insensitively, so subject "CN=x" with issuer
                // "cn=x" counts as self-signed. No signature is checked.
                return string.Equals(certificate.SubjectName?.Name, certificate.IssuerName?.Name, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string DescribeIssuer(X509Chain chain, X509Certificate2 leaf)
        {
            try
            {
                if (chain?.ChainElements != null && chain.ChainElements.Count > 0)
                {
                    // The last chain element is the one nearest the root, and its Issuer is
                    // reported. When the chain is empty, the leaf's own issuer is used instead.
                    var root = chain.ChainElements[chain.ChainElements.Count - 1];
                    if (root?.Certificate != null)
                    {
                        return root.Certificate.Issuer;
                    }
                }

                return leaf?.Issuer;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool UsesSystemProxy => _useSystemProxy;

        public async Task<PinnedFetchResult> FetchAsync(string url, IEnumerable<KeyValuePair<string, string>> headers, CancellationToken cancellationToken)
        {
            // Declared outside the try so that both catch blocks can read the issuer the TLS
            // callback stored on it.
            HttpRequestMessage request = null;

            try
            {
                using (request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    if (headers != null)
                    {
                        foreach (var kvp in headers)
                        {
                            // Entries with null or empty names are skipped, and values are added
                            // without header validation.
                            if (!string.IsNullOrEmpty(kvp.Key))
                            {
                                request.Headers.TryAddWithoutValidation(kvp.Key, kvp.Value);
                            }
                        }
                    }

                    // ResponseHeadersRead returns once the headers arrive, so the status and
                    // Content-Length can be checked before any body is downloaded.
                    using (var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
                    {
                        // Any status outside 200-299 is reported with its code and no body.
                        if (!response.IsSuccessStatusCode)
                        {
                            return PinnedFetchResult.Failure(ePinnedFetchOutcome.HttpError, (int)response.StatusCode);
                        }

                        var declaredLength = response.Content?.Headers?.ContentLength;
                        // A declared length over the cap fails at once. A missing length, as with
                        // chunked replies, is left to the streaming check in ReadBoundedAsync.
                        if (declaredLength.HasValue && declaredLength.Value > _maxBytes)
                        {
                            return PinnedFetchResult.Failure(ePinnedFetchOutcome.TooLarge, (int)response.StatusCode);
                        }

                        var body = await ReadBoundedAsync(response, cancellationToken).ConfigureAwait(false);
                        if (body == null)
                        {
                            return PinnedFetchResult.Failure(ePinnedFetchOutcome.TooLarge, (int)response.StatusCode);
                        }

                        return PinnedFetchResult.Success(body, response.Content?.Headers?.ContentType?.ToString(), (int)response.StatusCode, CollectHeaders(response));
                    }
                }
            }
            catch (OperationCanceledException e)
            {
                // A certificate rejection may surface as a cancellation, so the stored issuer is
                // checked first and takes priority over the timeout reading.
                var issuer = TakeRejectedIssuer(request);
                if (issuer != null)
                {
                    s_Logger.LogWarning($"fetch rejected the certificate (as cancellation) - via [{(_useSystemProxy ? "system proxy" : "direct")}] url [{url}] issuer [{issuer}]");
                    return PinnedFetchResult.Failure(ePinnedFetchOutcome.CertificateRejected, observedIssuer: issuer);
                }

                // HttpClient also reports its own timeout as a cancellation, so when the caller's
                // token was not cancelled, the cause is taken to be the timeout.
                var wasCancelled = cancellationToken.IsCancellationRequested;
                s_Logger.LogWarning($"fetch {(wasCancelled ? "was cancelled" : "timed out")} - via [{(_useSystemProxy ? "system proxy" : "direct")}] url [{url}] - {Describe(e)}");
                return PinnedFetchResult.Failure(wasCancelled ? ePinnedFetchOutcome.Cancelled : ePinnedFetchOutcome.ConnectionTimedOut);
            }
            catch (Exception e)
            {
                var issuer = TakeRejectedIssuer(request);
                // Without a stored issuer, an AuthenticationException or a TrustFailure
                // WebException anywhere in the inner chain still marks a certificate rejection,
                // with a null observed issuer.
                if (issuer != null || LooksLikeTlsFailure(e))
                {
                    s_Logger.LogWarning($"fetch rejected the certificate - via [{(_useSystemProxy ? "system proxy" : "direct")}] url [{url}] issuer [{issuer ?? "<unknown>"}] - {Describe(e)}");
                    return PinnedFetchResult.Failure(ePinnedFetchOutcome.CertificateRejected, observedIssuer: issuer);
                }

                s_Logger.LogWarning($"fetch could not reach the origin - via [{(_useSystemProxy ? "system proxy" : "direct")}] url [{url}] - {Describe(e)}");
                // All remaining exceptions map to ConnectionFailed.
                return PinnedFetchResult.Failure(ePinnedFetchOutcome.ConnectionFailed);
            }
        }

        private static Dictionary<string, string> CollectHeaders(HttpResponseMessage response)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                if (response?.Headers != null)
                {
                    foreach (var header in response.Headers)
                    {
                        // Multiple values are joined with ", ". Content headers are added second,
                        // so they overwrite a response header of the same name in any letter case.
                        result[header.Key] = string.Join(", ", header.Value);
                    }
                }

                if (response?.Content?.Headers != null)
                {
                    foreach (var header in response.Content.Headers)
                    {
                        result[header.Key] = string.Join(", ", header.Value);
                    }
                }
            }
            catch (Exception)
            {
            }

            // If enumeration throws, whatever was collected so far is returned.
            return result;
        }

        private static string TakeRejectedIssuer(HttpRequestMessage request)
        {
            try
            {
                if (request?.Properties != null && request.Properties.TryGetValue(kRejectedIssuerKey, out var issuer))
                {
                    // Anything other than a string under the key yields null.
                    return issuer as string;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        private static bool LooksLikeTlsFailure(Exception ex)
        {
            // Walks the exception and each InnerException, so a TLS failure wrapped in another
            // exception is still recognised.
            for (var current = ex; current != null; current = current.InnerException)
            {
                if (current is AuthenticationException)
                {
                    return true;
                }

                if (current is WebException webException && webException.Status == WebExceptionStatus.TrustFailure)
                {
                    return true;
                }
            }

            return false;
        }

        private static string Describe(Exception ex)
        {
            var builder = new StringBuilder();
            // Produces text with the outermost exception first, for example "A: m1 <- B: m2
            // (WebExceptionStatus.ConnectFailure)".
            for (var current = ex; current != null; current = current.InnerException)
            {
                if (builder.Length > 0)
                {
                    builder.Append(" <- ");
                }

                builder.Append(current.GetType().Name).Append(": ").Append(current.Message);

                if (current is WebException webException)
                {
                    builder.Append(" (WebExceptionStatus.").Append(webException.Status).Append(")");
                }
            }

            return builder.ToString();
        }

        private async Task<byte[]> ReadBoundedAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
            using (var buffer = new MemoryStream())
            {
                // Reads 16 KiB at a time and checks the cap before each chunk is kept.
                var chunk = new byte[16 * 1024];
                while (true)
                {
                    var read = await stream.ReadAsync(chunk, 0, chunk.Length, cancellationToken).ConfigureAwait(false);
                    if (read <= 0)
                    {
                        break;
                    }

                    // A body exactly at the cap is accepted. With the 8,388,608-byte cap,
                    // 8,380,000 buffered bytes plus a 16,384-byte read give 8,396,384, so null is
                    // returned and FetchAsync reports TooLarge.
                    if (buffer.Length + read > _maxBytes)
                    {
                        return null;
                    }

                    buffer.Write(chunk, 0, read);
                }

                // An empty body yields an empty array, not null, so it still counts as a success.
                return buffer.ToArray();
            }
        }
    }
}
