/*
 * Built-in screen capture app. Launch opens the media recorder window in image mode; the video
 * recorder app opens the same window in video mode.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Actions;
using System;

namespace IxneVia.Client.Core.ODKv2
{
	public class ScreenCaptureBuiltInApp : BuiltInAppBase
	{
		/// <summary>
		/// The first image argument is null.
		/// </summary>
		public ScreenCaptureBuiltInApp() : base(null, "Screen-Capture.png") { }

		public override void Launch()
		{
			// Unlike the screenshots app, this opens the recorder itself rather than the media
			// player.
			var action = new ActionOpenMediaRecorderWindow
				{
					MediaRecorderMediaMode = eMediaType.Image
				};
			action.InvokeManual();
		}

		public override string Name { get { return "ScreenCapture"; } }

		public override string Title { get { return "Screen Capture"; } }

		public override string Description { get { return "Screen Capture"; } }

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
		public override string AccessName { get { return "com.ixnevia.builtin.screencapture"; } }

	}
}
