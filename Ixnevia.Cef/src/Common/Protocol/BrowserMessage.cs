using Ixnevia;

namespace Ixnevia.Cef.Common.Protocol
{
    /// <summary>
    /// Message codes sent from the main process to page-rendering processes; each code is its
    /// ordinal value.
    /// </summary>
    public enum BrowserMessage
    {
        FunctionCallbackResult,
        GetExtraObjectCallback,
        InvokeEvent,
        SetProperty,
        CreateObject,
        SetCustomMethod,
        InitializeNewWindow,
        ApplyWindowsContentScript,
        ApplyMatchesContentScript,
        InitializeDynamicApi,
        ExecuteJavascript,
        InitializeNewBrowserTab,
        GetIxneviaMediaCallback,
        UpdateHostedAppPermission,
        UpdateExtensionMediaFolder,
        FunctionCancelCallback,

        // The same messages under the names that the app-window code sends them by.
        GetServiceCallback = GetExtraObjectCallback,
        ProtocolSetPropertyRequest = SetProperty,
        ProtocolCreateObjectRequest = CreateObject,
        ProtocolSetMethodRequest = SetCustomMethod,
        CreateWindow = InitializeNewWindow,
        UpdateContentScriptData = ApplyWindowsContentScript,
        UpdateMatchesContentScriptData = ApplyMatchesContentScript,
        LogitechInit = InitializeDynamicApi,
        ImageDownloadResponse = GetIxneviaMediaCallback,
        ExtensionHostedWebAppPermissions = UpdateHostedAppPermission,


        /// <summary>
        /// Renderer codes start right after this entry, so inserting elsewhere would shift every
        /// later code on both sides.
        /// </summary>
        LastMessage = FunctionCancelCallback + 1 // !!! DO NOT Change the order - only add message before this "LastMessage" one !!!
    }
}
