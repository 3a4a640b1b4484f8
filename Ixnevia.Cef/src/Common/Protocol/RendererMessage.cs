using Ixnevia;

namespace Ixnevia.Cef.Common.Protocol
{
    /// <summary>
    /// Message codes sent from page-rendering processes back to the main process.
    /// </summary>
    public enum RendererMessage
    {
        /// <summary>
        /// Starting above BrowserMessage.LastMessage keeps both code ranges apart, so one number
        /// never means two messages.
        /// </summary>
        FunctionCallback = (int)BrowserMessage.LastMessage + 1,  //Start after last browsermessage
        InitializeNewBrowserTabCallback,
        InitializeNewWindowCallback,
        InitializeNewWindow = InitializeNewWindowCallback,
        GetIxneviaMedia,
        ListenerAdded,
        ListenerRemoved,
        HostedFrameDestroyed,
        LastMessage                 // !!! DO NOT Change the order - only add message before this "LastMessage" one !!!
    }
}
