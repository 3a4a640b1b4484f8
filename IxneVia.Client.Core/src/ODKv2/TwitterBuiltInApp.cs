/*
 * Built-in Twitter app, opened as a generic web app window with the twitter window ID. Title is
 * not overridden, so the base class value applies.
 */
using IxneVia.Client.Core.Windows;
using IxneVia.BL.Interfaces.Enums;
using System;

namespace IxneVia.Client.Core.ODKv2
{
    public class TwitterBuiltInApp : BuiltInAppBase
	{
        /// <summary>
        /// The first image argument is null.
        /// </summary>
        public TwitterBuiltInApp()
			: base(null, "twitter.png") { }

		public override void Launch()
		{
            // The enum member is lowercase "twitter", unlike the other window IDs.
            ViewModels.WindowsManager.Instance.BrowserManagerObj.OpenWebAppWindow_OMT(typeof(WindowWebAppGeneric), eWindowID.twitter);
		}

		public override string Name { get { return "Twitter"; } }

		public override string Description { get { return "Twitter"; } }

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
		public override string AccessName { get { return "com.ixnevia.builtin.twitter"; } }

	}
}
