/*
 * Built-in Facebook app, opened as a generic web app window with the Facebook window ID. Its Name
 * is "FacebookWebApp", while its Title is "Facebook".
 */
using IxneVia.Client.Core.Windows;
using IxneVia.BL.Interfaces.Enums;
using System;

namespace IxneVia.Client.Core.ODKv2
{
    public class FacebookBuiltInApp : BuiltInAppBase
	{
        /// <summary>
        /// The first image argument is null; only the second name is given.
        /// </summary>
        public FacebookBuiltInApp()
			: base(null, "Facebook.png") { }

		public override void Launch()
		{
            // The window type and eWindowID together select which web app opens.
            ViewModels.WindowsManager.Instance.BrowserManagerObj.OpenWebAppWindow_OMT(typeof(WindowWebAppGeneric), eWindowID.Facebook);
		}

        public override string Name { get { return "FacebookWebApp"; } }

        public override string Title { get { return "Facebook"; } }

		public override string Description { get { return "Facebook"; } }

		public override Version Version
		{
			// A new Version is created on each read.
			get { return new Version("1.0.0.0"); }
		}

		public override Version MinimumIxneviaVersion
		{
			get { return new Version("0.77.3.0"); }
		}

		/// <summary>
		/// Fixed access name identifying this built-in app.
		/// </summary>
		public override string AccessName { get { return "com.ixnevia.builtin.facebook"; } }

	}
}
