/*
 * Built-in TeamSpeak app. Launch opens WindowTeamSpeakLauncher; Title is not overridden, so the
 * base class value applies.
 */
using System;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ODKv2
{
	public class TeamSpeakBuiltInApp : BuiltInAppBase
	{
		/// <summary>
		/// Passes two image resource names to BuiltInAppBase.
		/// </summary>
		public TeamSpeakBuiltInApp() : base("TeamSpeakWidgetIcon_256x256_MouseOver.png", "OW_TeamSpeak.png") { }

		public override void Launch()
		{
            WindowsManager.Instance.OpenWindow<WindowTeamSpeakLauncher>();
        }

		public override string Name { get { return "TeamSpeak"; } }

		public override string Description { get { return "TeamSpeak Overlay App"; } }

		public override Version Version
		{
			get { return new Version("1.0.0.1"); }
		}

		public override Version MinimumIxneviaVersion
		{
			// Same minimum version as the other built-in apps.
			get { return new Version("0.77.3.0"); }
		}

		/// <summary>
		/// Fixed access name identifying this built-in app.
		/// </summary>
		public override string AccessName { get { return "com.ixnevia.builtin.teamspeak"; } }

	}
}
