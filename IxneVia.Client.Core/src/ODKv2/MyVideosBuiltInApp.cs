/*
 * Built-in videos app. Launch runs an action that opens the media player through the media
 * recorder in video mode; the screenshots app does the same in image mode.
 */
using System;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Actions;

namespace IxneVia.Client.Core.ODKv2
{
	public class MyVideosBuiltInApp : BuiltInAppBase
	{
		/// <summary>
		/// The first image argument is null.
		/// </summary>
		public MyVideosBuiltInApp() : base(null, "My-Videos.png") { }

		public override void Launch()
		{
			// Video mode is what separates this app from the screenshots app.
			ActionOpenMediaPlayerViaMediaRecorder action = new ActionOpenMediaPlayerViaMediaRecorder
                {
                    MediaRecorderMediaMode = eMediaType.Video
                };
			action.InvokeManual();
		}

		public override string Name { get { return "MyVideos"; } }

		public override string Title { get { return "Videos"; } }

		public override string Description { get { return "My Videos"; } }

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
		public override string AccessName { get { return "com.ixnevia.builtin.videos"; } }

	}
}
