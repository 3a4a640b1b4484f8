/*
 * Creates web-app extensions whose launch does nothing. The base is built with null as its second
 * argument.
 */
using IxneVia.Client.BL;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.Managers;
using Ixnevia.Extensions;

namespace IxneVia.Client.Core.ODKv2
{
    public class ComponentExtension : ExtensionWebApp
    {
        public ComponentExtension(IExtensionsService service, ExtensionData data) : base(service, null, data)
        {

        }

        /// <summary>
        /// Left empty, so launching a component extension runs no launch steps here.
        /// </summary>
        protected override void DoLaunch(object i_Parameter, bool silent = true)
        {
        }
    }
}
