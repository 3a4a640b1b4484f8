/*
 * Built-in video recorder app. Launch opens the media recorder window in video mode; the screen
 * capture app opens the same window in image mode.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Actions;
using System;

namespace IxneVia.Client.Core.ODKv2
{
    public class VideoRecorderBuiltInApp : BuiltInAppBase
    {
        /// <summary>
        /// The first image argument is null.
        /// </summary>
        public VideoRecorderBuiltInApp() : base(null, "Video-Recorder.png") { }

        public override void Launch()
        {
            // Video mode is what separates this app from the screen capture app.
            var action = new ActionOpenMediaRecorderWindow
                {
                    MediaRecorderMediaMode = eMediaType.Video
                };
            action.InvokeManual();
        }

        /// <summary>
        /// The Name "VideoCapture" differs from both its Title and its access name.
        /// </summary>
        public override string Name { get { return "VideoCapture"; } }

        public override string Title { get { return "Video Recorder"; } }

		public override string Description { get { return "Video Recorder"; } }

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
		public override string AccessName { get { return "com.ixnevia.builtin.videorecorder"; } }
    }
}
