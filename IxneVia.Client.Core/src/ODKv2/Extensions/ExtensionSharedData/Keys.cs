/*
 * Builds namespaced shared-data keys by joining the prefix, an origin id and a target id with
 * dots. A key can be used directly wherever a string is expected.
 */
namespace IxneVia.Client.Core.ODKv2.Extensions.ExtensionSharedData
{
    internal static class Keys
    {
        public const string kSharedDataNamespace = "sharedData";
        public sealed class Key
        {
            public const string kPrefix = kSharedDataNamespace;
            public const char kSeparator = '.';

            private readonly string _keyNameSpace;
            internal Key(string originUID, string tragetUID)
            {
                // For example, origin "a" and target "b" give "sharedData.a.b"; a null id becomes
                // empty text, so a null origin gives "sharedData..b".
                _keyNameSpace = $"{kPrefix}{kSeparator}{originUID}{kSeparator}{tragetUID}";
            }

            /// <summary>
            /// The implicit conversion lets a Key be passed as a string without calling ToString.
            /// </summary>
            public static implicit operator string(Key key) => key.ToString();
            public override string ToString() => _keyNameSpace;
        }
    }

}
