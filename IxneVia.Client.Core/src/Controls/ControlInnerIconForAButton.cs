/*
 * A Button subclass that exposes four bool dependency properties for the pressed, hover, enabled
 * and checked states of a surrounding button. Nothing in this class computes or updates these
 * values, so the owner must set or bind them, and a style or template can then react to them. The
 * static constructor registers the four properties and makes WPF look up this class's own default
 * style.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
	/// <summary>
	/// A little button that is being hovered together with and when the
	/// surrounding button is being hovered.
	/// </summary>
	public class ControlInnerIconForAButton : Button
	{
		/// <summary>
		/// Assigned first in the static constructor because every registration below uses it as the
		/// owner type.
		/// </summary>
		private static readonly Type s_thisType;

		public static readonly DependencyProperty IsSurroundingButtonPressedProperty;

		public bool IsSurroundingButtonPressed
		{
			get { return (bool)this.GetValue(IsSurroundingButtonPressedProperty); }
			set { this.SetValue(IsSurroundingButtonPressedProperty, value); }
		}

		public static readonly DependencyProperty IsSurroundingButtonInMouseOverProperty;

		public bool IsSurroundingButtonInMouseOver
		{
			get { return (bool)this.GetValue(IsSurroundingButtonInMouseOverProperty); }
			set { this.SetValue(IsSurroundingButtonInMouseOverProperty, value); }
		}

		public static readonly DependencyProperty IsSurroundingButtonEnabledProperty;

		public bool IsSurroundingButtonEnabled
		{
			get { return (bool)this.GetValue(IsSurroundingButtonEnabledProperty); }
			set { this.SetValue(IsSurroundingButtonEnabledProperty, value); }
		}

		public static readonly DependencyProperty IsSurroundingButtonCheckedProperty;

		public bool IsSurroundingButtonChecked
		{
			get { return (bool)this.GetValue(IsSurroundingButtonCheckedProperty); }
			set { this.SetValue(IsSurroundingButtonCheckedProperty, value); }
		}

		static ControlInnerIconForAButton()
		{
			s_thisType = typeof(ControlInnerIconForAButton);
			// Registered without metadata, so each property defaults to false and has no change
			// callback.
			IsSurroundingButtonPressedProperty = DependencyProperty.Register("IsSurroundingButtonPressed", typeof(bool), s_thisType);
			IsSurroundingButtonInMouseOverProperty = DependencyProperty.Register("IsSurroundingButtonInMouseOver", typeof(bool), s_thisType);
			IsSurroundingButtonEnabledProperty = DependencyProperty.Register("IsSurroundingButtonEnabled", typeof(bool), s_thisType);
			IsSurroundingButtonCheckedProperty = DependencyProperty.Register("IsSurroundingButtonChecked", typeof(bool), s_thisType);

			// Setup a metadata to tell wpf what type the default style should be applied to
			DefaultStyleKeyProperty.OverrideMetadata(s_thisType, new FrameworkPropertyMetadata(s_thisType));
		}
	}
}
