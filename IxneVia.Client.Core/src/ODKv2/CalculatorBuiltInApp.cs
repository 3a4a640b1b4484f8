/*
 * Built-in calculator app. Launch opens the generic web app window with the Calculator window ID;
 * Title is not overridden, so the base class value applies.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Windows;
using System;

namespace IxneVia.Client.Core.ODKv2
{
	public class CalculatorBuiltInApp : BuiltInAppBase
	{
        /// <summary>
        /// Passes two image resource names to BuiltInAppBase.
        /// </summary>
        public CalculatorBuiltInApp()
			: base("CalculatorWidgetIcon_256x256_MouseOver.png", "Calculator.png") { }

		public override void Launch()
		{
            // The window type and eWindowID together select which web app opens.
            ViewModels.WindowsManager.Instance.BrowserManagerObj.OpenWebAppWindow_OMT(typeof(WindowWebAppGeneric), eWindowID.Calculator);
		}

		public override string Name { get { return "Calculator"; } }

		public override string Description { get { return "Calculator"; } }

		public override Version Version
		{
			get { return new Version("1.0.0.0"); }
		}

		public override Version MinimumIxneviaVersion
		{
			// Same minimum version as the other built-in apps in this folder.
			get { return new Version("0.77.3.0"); }
		}

		/// <summary>
		/// Fixed access name identifying this built-in app.
		/// </summary>
		public override string AccessName { get { return "com.ixnevia.builtin.calculator"; } }

	}
}
