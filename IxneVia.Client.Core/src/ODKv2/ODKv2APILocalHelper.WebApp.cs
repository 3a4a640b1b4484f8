namespace IxneVia.Client.Core.ODKv2
{
    public abstract partial class ODKv2APILocalHelper
    {
        /// <summary>The app, when it is made of web pages.</summary>
        protected ExtensionWebApp WebAppExtension => Extension as ExtensionWebApp;
    }
}
