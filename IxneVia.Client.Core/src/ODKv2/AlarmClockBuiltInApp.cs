/*
 * Built-in alarm clock app. Its identity and versions are constants, and Launch opens
 * WindowAlarmClock through the windows manager.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using System;

namespace IxneVia.Client.Core.ODKv2
{
	public class AlarmClockBuiltInApp : BuiltInAppBase
	{
        /// <summary>
        /// Passes two image resource names to BuiltInAppBase.
        /// </summary>
        public AlarmClockBuiltInApp()
			: base("AlarmClockWidgetIcon_256x256_MouseOver.png", "Alarm-Clock.png") { }

		public override void Launch()
		{
            // The second argument passed to OpenWindow is false.
            WindowsManager.Instance.OpenWindow(typeof(WindowAlarmClock), false);
		}

		public override string Name { get { return "AlarmClock"; } }

		public override string Description { get { return "Alarm Clock"; } }

		public override string Title { get { return "Alarm Clock"; } }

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
		public override string AccessName { get { return "com.ixnevia.builtin.alarmclock"; } }

	}
}
