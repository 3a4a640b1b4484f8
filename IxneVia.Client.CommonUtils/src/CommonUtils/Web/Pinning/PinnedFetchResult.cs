/*
 * Holds the immutable result of one fetch, which can be built only through the Success and Failure
 * factories. A success carries the body, content type, status and headers, and a failure carries
 * an outcome with an optional status and rejected issuer. ToAnalyticsExtras flattens either kind
 * into string pairs for reporting.
 */
using System;
using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.Web.Pinning
{
    public sealed class PinnedFetchResult
    {
        public ePinnedFetchOutcome Outcome { get; private set; }

        public byte[] Body { get; private set; }

        public string ContentType { get; private set; }

        public Dictionary<string, string> Headers { get; private set; }

        public int StatusCode { get; private set; }

        public string ObservedIssuer { get; private set; }

        /// <summary>
        /// A Success built with a null body still reports false here.
        /// </summary>
        public bool IsSuccess => Outcome == ePinnedFetchOutcome.Success && Body != null;

        private PinnedFetchResult()
        {
        }

        public static PinnedFetchResult Success(byte[] body, string contentType, int statusCode, Dictionary<string, string> headers = null)
        {
            return new PinnedFetchResult
            {
                Outcome = ePinnedFetchOutcome.Success,
                Body = body,
                ContentType = contentType,
                StatusCode = statusCode,
                Headers = headers ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            };
        }

        public static PinnedFetchResult Failure(ePinnedFetchOutcome outcome, int statusCode = 0, string observedIssuer = null)
        {
            return new PinnedFetchResult
            {
                Outcome = outcome,
                StatusCode = statusCode,
                ObservedIssuer = observedIssuer
            };
        }

        public Dictionary<string, string> ToAnalyticsExtras(string host)
        {
            // Nulls become empty strings and a failure without a status reports "0", so all four
            // keys are always present.
            return new Dictionary<string, string>
            {
                { "host", host ?? string.Empty },
                { "outcome", Outcome.ToString() },
                { "status", StatusCode.ToString() },
                { "observed_issuer", ObservedIssuer ?? string.Empty }
            };
        }
    }
}
