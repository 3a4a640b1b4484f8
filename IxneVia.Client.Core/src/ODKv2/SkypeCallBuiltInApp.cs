/*
 * Built-in Skype call app. Launch opens WindowCallPanel through the generic OpenWindow overload.
 */
using System;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ODKv2
{
	public class SkypeCallBuiltInApp : BuiltInAppBase
	{
		/// <summary>
		/// The first image argument is null.
		/// </summary>
		public SkypeCallBuiltInApp() : base(null, "Skype-Call.png") { }

		public override void Launch()
		{
            // Uses the generic overload with no extra argument, unlike the Type-based calls
            // elsewhere.
            WindowsManager.Instance.OpenWindow<WindowCallPanel>();
		}

		public override string Name { get { return "SkypeCall"; } }

		public override string Title { get { return "Skype Call"; } }

		public override string Description { get { return "Skype Call"; } }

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
		public override string AccessName { get { return "com.ixnevia.builtin.skypecall"; } }

	}
}
