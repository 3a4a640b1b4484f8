/*
 * Built-in notepad app, opened as a generic web app window with the Notepad window ID. Title is
 * not overridden, so the base class value applies.
 */
using IxneVia.Client.Core.Windows;
using IxneVia.BL.Interfaces.Enums;
using System;

namespace IxneVia.Client.Core.ODKv2
{
    public class NotepadBuiltInApp : BuiltInAppBase
	{
        /// <summary>
        /// Passes two image resource names to BuiltInAppBase.
        /// </summary>
        public NotepadBuiltInApp()
			: base("NotepadWidgetIcon_256x256_MouseOver.png", "notepad.png") { }

		public override void Launch()
		{
            // The window type and eWindowID together select which web app opens.
            ViewModels.WindowsManager.Instance.BrowserManagerObj.OpenWebAppWindow_OMT(typeof(WindowWebAppGeneric), eWindowID.Notepad);
		}

        public override string Name { get { return "Notepad"; } }

		public override string Description { get { return "Notepad"; } }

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
		public override string AccessName { get { return "com.ixnevia.builtin.notepad"; } }

	}
}
