using System.Windows;

namespace System.Windows.Input
{
	/// <summary>
	/// Loosely-typed parameter to pass in to the command.
	/// </summary>
	[System.Windows.Markup.ContentProperty("Value")]
	public class CommandParameter : DependencyObject
	{
		/// <summary>
		/// Must stay above the property registrations below, as static initializers run in textual
		/// order.
		/// </summary>
		private static Type s_thisType = typeof(CommandParameter);

		//---------------------------------------------------------------------------------------

		/// <summary>
		/// The parameter's name to look up in a CommandParameterCollection, if 
		/// the command parameters are specified in one.
		/// </summary>
		public string Key
		{
			get { return (string)GetValue(KeyProperty); }
			set { SetValue(KeyProperty, value); }
		}
		/// <summary>
		/// Key defaults to an empty string, never null, unless set to null explicitly.
		/// </summary>
		public static readonly DependencyProperty KeyProperty = DependencyProperty.Register("Key", typeof(string), s_thisType, new UIPropertyMetadata(String.Empty));

		//---------------------------------------------------------------------------------------

		/// <summary>
		/// The value of the parameter.  If it is one-per-instance of a command, 
		/// this is the same as the CommandParameter property.
		/// </summary>
		public object Value
		{
			get { return GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), s_thisType, new UIPropertyMetadata(null));

		//---------------------------------------------------------------------------------------

		public override string ToString()
		{
			// Falls back to the type name when Value is null.
			if (Value != null)
			{
				return Value.ToString();
			}
			return (base.ToString());
		}
	}
}
