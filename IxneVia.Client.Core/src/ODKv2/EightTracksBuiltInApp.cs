/*
 * Built-in 8Tracks app, opened as a generic web app window with the EightTracks window ID. Its
 * Name "EightTracks" differs from its Title "8Tracks".
 */
using IxneVia.Client.Core.Windows;
using IxneVia.BL.Interfaces.Enums;
using System;

namespace IxneVia.Client.Core.ODKv2
{
    public class EightTracksBuiltInApp : BuiltInAppBase
	{
        /// <summary>
        /// Passes two image resource names to BuiltInAppBase.
        /// </summary>
        public EightTracksBuiltInApp()
            : base("8tracksWidgetIcon_256x256_MouseOver.png", "8Tracks.png") { }

		public override void Launch()
		{
            // The window type and eWindowID together select which web app opens.
            ViewModels.WindowsManager.Instance.BrowserManagerObj.OpenWebAppWindow_OMT(typeof(WindowWebAppGeneric), eWindowID.EightTracks);
		}

        public override string Name { get { return "EightTracks"; } }

        public override string Title { get { return "8Tracks"; } }

		public override string Description { get { return "8Tracks"; } }
        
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
		public override string AccessName { get { return "com.ixnevia.builtin.eighttracks"; } }

	}
}
