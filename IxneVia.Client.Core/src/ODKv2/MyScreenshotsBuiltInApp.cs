/*
 * Built-in screenshots app. Launch runs an action that opens the media player through the media
 * recorder in image mode; the video app does the same in video mode.
 */
using System;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Actions;

namespace IxneVia.Client.Core.ODKv2
{
	public class MyScreenshotsBuiltInApp : BuiltInAppBase
	{
		/// <summary>
		/// The first image argument is null.
		/// </summary>
		public MyScreenshotsBuiltInApp() : base(null, "My-Screenshots.png"){}

		public override void Launch()
		{
			// Image mode is what separates this app from the videos app.
			ActionOpenMediaPlayerViaMediaRecorder action = new ActionOpenMediaPlayerViaMediaRecorder
                {
                    MediaRecorderMediaMode = eMediaType.Image
                };
			action.InvokeManual();
		}

		/// <summary>
		/// The Name is "MyScreenShots" while the access name ends in "screenshots".
		/// </summary>
		public override string Name { get { return "MyScreenShots"; } }

		public override string Title { get { return "Screenshots"; } }

		public override string Description { get { return "My Screenshots"; } }

		public override Version Version
		{
			get { return new Version("1.0.0.0"); }
		}

		public override Version MinimumIxneviaVersion
		{
			// Same minimum version as the other built-in apps here.
			get { return new Version("0.77.3.0"); }
		}

		/// <summary>
		/// Fixed access name identifying this built-in app.
		/// </summary>
		public override string AccessName { get { return "com.ixnevia.builtin.screenshots"; } }

	}
}
