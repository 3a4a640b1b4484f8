using System;
using System.Windows;
using System.Windows.Input;

namespace System.Windows.Input
{
	/// <summary>
	/// KeyBindingBindable
	/// <br/><br/>
	/// WPF Key Binding does not support the properties as dependency properties.
	/// Thus, using the properties as bindings is not supported.
	/// This class extends KeyBinding and in this class
	/// binding is supported for Command, commandParameter and commandTarget
	/// <br/><br/>
	/// If using command as the key binding, [ExecutedRoutedEventArgs] is available on the OnExecute
	/// </summary>
	public sealed class KeyBindingBindable : KeyBinding
	{
		//-------------------------------------------------------------
		//  Constructors
		//-------------------------------------------------------------
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the KeyBindingBindable class.
		/// </summary>
		public KeyBindingBindable() : base() { }
		/// <summary>
		/// Initializes a new instance of the KeyBindingBindable class.
		/// </summary>
		/// <param name="command">Command to associate with the keyboard input</param>
		/// <param name="gesture">Key Gesture that must occur to invoke the Command</param>
		public KeyBindingBindable(ICommand command, KeyGesture gesture) : base(command, gesture) { }
		/// <summary>
		/// Initializes a new instance of the KeyBindingBindable class.
		/// </summary>
		/// <param name="command">Command to associate with the keyboard input</param>
		/// <param name="key">Key that must activate the command</param>
		/// <param name="modifiers">ModifierKeys that must be pressed along with the that must occur to invoke the Command</param>
		public KeyBindingBindable(ICommand command, Key key, ModifierKeys modifiers) : base(command, new KeyGesture(key, modifiers)) { }
		#endregion Constructors

		//-------------------------------------------------------------
		//  Public Members
		//-------------------------------------------------------------
		#region Public Members
		/// <summary>
		/// Command that associated with this KeyBinding
		/// </summary>
		public ICommand CommandBindable
		{
			// Reads the dependency property, not the inherited Command, so the two can differ when
			// Command is set directly.
			get
			{
				return (ICommand) this.GetValue(CommandBindableProperty);
			}
			set
			{
				this.SetValue(CommandBindableProperty, value);
			}
		}

		/// <summary>
		/// Parameters of the Command.
		/// Can be null if no parameter is required
		/// </summary>
		public object CommandParameterBindable
		{
			// Read from the bindable property only; it reaches the command through the change
			// callback.
			get
			{
				return this.GetValue(CommandParameterBindableProperty);
			}
			set
			{
				this.SetValue(CommandParameterBindableProperty, value);
			}
		}
		/// <summary>
		/// Target Element the Command will executed against.
		/// </summary>
		public IInputElement CommandTargetBindable
		{
			get
			{
				return (IInputElement) this.GetValue(CommandTargetBindableProperty);
			}
			set
			{
				this.SetValue(CommandTargetBindableProperty, value);
			}
		}
		#endregion Public Members

		#region Private Methods
		/// <summary>
		/// Copies CommandBindable into the inherited Command. Mirroring is one way: assigning
		/// Command directly leaves CommandBindable unchanged. With a null default, no callback runs
		/// until CommandBindable is first set, so a command passed to a constructor stays in effect
		/// until then; binding it to null later clears it.
		/// </summary>
		private static void CommandProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var keyBindingBindableInstance = (KeyBindingBindable) d;

			if (keyBindingBindableInstance != null)
			{
				if (e.NewValue != e.OldValue)
				{
					keyBindingBindableInstance.Command = (ICommand) e.NewValue;
				}
			}
		}
		/// <summary>
		/// Same one-way mirroring into CommandParameter; a null value clears the parameter.
		/// </summary>
		private static void CommandParameterProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var keyBindingBindableInstance = (KeyBindingBindable) d;

			if (keyBindingBindableInstance != null)
			{
				if (e.NewValue != e.OldValue)
				{
					keyBindingBindableInstance.CommandParameter = e.NewValue;
				}
			}
		}
		/// <summary>
		/// Same one-way mirroring into CommandTarget.
		/// </summary>
		private static void CommandTargetProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var keyBindingBindableInstance = (KeyBindingBindable) d;

			if (keyBindingBindableInstance != null)
			{
				if (e.NewValue != e.OldValue)
				{
					keyBindingBindableInstance.CommandTarget = (IInputElement) e.NewValue;
				}
			}
		}
		#endregion Private Methods

		//-------------------------------------------------------------
		//  Dependency Properties Definitions
		//-------------------------------------------------------------
		#region Dependency Properties Definitions
		private static Type s_thisType = typeof(KeyBindingBindable);
		/// <summary>
		/// s_thisType must stay declared above these fields, because static initializers run in
		/// textual order and Register would otherwise get a null owner type.
		/// </summary>
		public static readonly DependencyProperty CommandBindableProperty = DependencyProperty.Register(
			"CommandBindable",
			typeof(ICommand),
			s_thisType,
			new FrameworkPropertyMetadata(null,
				new PropertyChangedCallback(CommandProperty_Changed))
			);
		public static readonly DependencyProperty CommandParameterBindableProperty = DependencyProperty.Register(
			"CommandParameterBindable",
			typeof(object),
			s_thisType,
			new FrameworkPropertyMetadata(null,
				new PropertyChangedCallback(CommandParameterProperty_Changed))
			);
		public static readonly DependencyProperty CommandTargetBindableProperty = DependencyProperty.Register(
			"CommandTargetBindable",
			typeof(IInputElement),
			s_thisType,
			new FrameworkPropertyMetadata(null,
				new PropertyChangedCallback(CommandTargetProperty_Changed))
			);
		#endregion Dependency Properties Definitions
	}
}
