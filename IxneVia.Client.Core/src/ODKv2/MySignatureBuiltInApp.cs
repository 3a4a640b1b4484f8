/*
 * Built-in signature app, opened as a generic web app window with the Signature window ID. Its
 * Name "SignatureAdmin", Title "My Signature" and Description "Signature" all differ.
 */
using IxneVia.Client.Core.Windows;
using IxneVia.BL.Interfaces.Enums;
using System;

namespace IxneVia.Client.Core.ODKv2
{
    public class MySignatureBuiltInApp : BuiltInAppBase
    {
        /// <summary>
        /// Passes two image resource names to BuiltInAppBase.
        /// </summary>
        public MySignatureBuiltInApp()
            : base("SignatureWidgetIcon_256x256_MouseOver.png", "my-signature.png") { }

        public override void Launch()
        {
            // The window type and eWindowID together select which web app opens.
            ViewModels.WindowsManager.Instance.BrowserManagerObj.OpenWebAppWindow_OMT(typeof(WindowWebAppGeneric), eWindowID.Signature);
        }

        public override string Name { get { return "SignatureAdmin"; } }

        public override string Title { get { return "My Signature"; } }

        public override string Description { get { return "Signature"; } } 

        public override Version Version
        {
            // A new Version is created on each read; Version compares by value.
            get { return new Version("1.0.0.0"); }
        }

        public override Version MinimumIxneviaVersion
        {
            get { return new Version("0.77.3.0"); }
        }

        /// <summary>
        /// Fixed access name identifying this built-in app.
        /// </summary>
        public override string AccessName { get { return "com.ixnevia.builtin.mysignature"; } }

    }
}
