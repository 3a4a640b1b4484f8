/*
 * Built-in music player app. Launch opens WindowMusicPlayer directly through the windows manager
 * rather than as a web app.
 */
using IxneVia.Client.Core.Windows;
using System;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.ODKv2
{
	public class MusicPlayerBuiltInApp : BuiltInAppBase
	{
        /// <summary>
        /// Passes two image resource names to BuiltInAppBase.
        /// </summary>
        public MusicPlayerBuiltInApp()
		: base("MusicPlayerWidgetIcon_256x256_MouseOver.png", "music-player.png") { }

        public override void Launch()
        {
            // The second argument passed to OpenWindow is false, the same as for the alarm clock.
            WindowsManager.Instance.OpenWindow(typeof(WindowMusicPlayer), false);
        }

		public override string Name { get { return "MusicPlayer"; } }

        public override string Title { get { return "Music Player"; } }

		public override string Description { get { return "Music Player"; } }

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
		public override string AccessName { get { return "com.ixnevia.builtin.musicplayer"; } }

	}
}
