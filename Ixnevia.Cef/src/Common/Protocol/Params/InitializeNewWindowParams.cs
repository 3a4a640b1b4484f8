/*
 * Names the new-window initialization fields, numbered 0 to 7 in declaration order, so reordering
 * them changes their values.
 */
using Ixnevia;

namespace Ixnevia.Cef.Common.Protocol.Params
{
    public enum InitializeNewWindowParams
    {
        ExtensionName,
        WindowName,
        HasInternalApi,
        Permissions,
        RequiresOWWebView,
        IxneviaExtensionUrl,
        WindowId,
        WhitelistLocalhost
    }
}
