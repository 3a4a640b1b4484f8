/*
 * Built-in Skype app. Launch opens the multi-IM window for the Skype service; Title is not
 * overridden, so the base class value applies.
 */
using System;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Actions;

namespace IxneVia.Client.Core.ODKv2
{
	public class SkypeBuiltInApp : BuiltInAppBase
	{
		/// <summary>
		/// The first image argument is null.
		/// </summary>
		public SkypeBuiltInApp() : base(null, "Skype.png") { }

		public override void Launch()
		{
			// The service ID chooses which IM service the window shows.
			ActionOpenMultiIMWindow window = new ActionOpenMultiIMWindow
				{
					IMServiceID = eIMServiceID.Skype
				};
			window.InvokeManual();
		}

		public override string Name { get { return "Skype"; } }

		public override string Description { get { return "Skype"; } }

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
		public override string AccessName { get { return "com.ixnevia.builtin.skype"; } }

	}
}
