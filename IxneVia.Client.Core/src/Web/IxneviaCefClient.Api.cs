namespace IxneVia.Client.Core.Web
{
    using IxneVia.Client.Core.ODKv2;

    public partial class IxneviaCefClient
    {
        /// <summary>
        /// The API container of the control that hosts the main view, or null.
        /// </summary>
        public IIxneviaApiContainer APIContriner => MainBrowserView?.Control as IIxneviaApiContainer;
    }
}
