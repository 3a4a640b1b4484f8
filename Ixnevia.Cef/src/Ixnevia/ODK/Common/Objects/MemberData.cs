using Ixnevia.Extensions;

namespace Ixnevia.ODK.Common.Objects
{
    /// <summary>
    /// A store member as the older app model names it. Its kinds stand here under the values this
    /// version's apps carry in their manifest's type (ExtensionData.Type).
    /// </summary>
    public static class MemberData
    {
        public static class eMemberType
        {
            /// <summary>A plain extension (manifest type "Extension").</summary>
            public const ExtensionType ExtensionType = global::Ixnevia.Extensions.ExtensionType.Extension;
        }
    }
}
