using System;

namespace IxneVia.Client.CommonUtils.Utils
{
    public static class URLUtils
    {
        public static string TryGetUrlScheme(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            // Only the first colon matters, so "a:b:c" yields scheme "a".
            var colonIdx = url.IndexOf(':');

            // require at least two chars for the scheme name
            if (colonIdx <= 1)
            {
                return null;
            }

            // Only A till Z allowed as first char
            for (var i = 0; i < colonIdx; i++)
            {
                var ch = url[i];
                var isLetter = (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z');
                
                // Since the first char can't be a number, restrict this check to after the first char
                var isSchemeChar = i > 0 && (ch >= '0' && ch <= '9' || ch == '+' || ch == '-' || ch == '.');

                if (!isLetter && !isSchemeChar)
                {
                    return null;
                }
            }

            // Lowercased so callers can compare against lowercase literals.
            return url.Substring(0, colonIdx).ToLowerInvariant();
        }

        public static bool HasScheme(string url, string scheme)
        {
            if (string.IsNullOrEmpty(scheme))
            {
                return false;
            }

            // A null scheme from an unparseable url never equals a non-empty scheme, so this
            // returns false.
            return String.Equals(TryGetUrlScheme(url), scheme, StringComparison.OrdinalIgnoreCase);
        }
    }
}
