/*
 * Declares a trigger action with four bindable properties: a yes/no answer, a do-not-show-again
 * choice, a game ID and a process name. Its Invoke body is empty, so firing the trigger only
 * leaves these values on the action.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;


namespace IxneVia.Client.Core.Actions
{
	/// <summary>
	/// With no access modifier the class is internal, so only XAML or code in this assembly can use
	/// it.
	/// </summary>
	class ActionSetInjectionChoiceByUserInput : TriggerAction<UIElement>
	{
	    /// <summary>
	    /// Must stay above the Register calls, because static fields initialize in textual order
	    /// and a null owner type makes Register throw.
	    /// </summary>
	    private static readonly Type s_thisType = typeof(ActionSetInjectionChoiceByUserInput);

		public static readonly DependencyProperty IsUserInputYesProperty = DependencyProperty.Register("IsUserInputYes", typeof(bool), s_thisType);
	    public bool IsUserInputYes
	    {
	        get { return (bool)GetValue(IsUserInputYesProperty); }
	        set { SetValue(IsUserInputYesProperty, value); }
	    }

		public static readonly DependencyProperty IsDontShowAgainSelectedProperty = DependencyProperty.Register("IsDontShowAgainSelected", typeof(bool), s_thisType);
	    public bool IsDontShowAgainSelected
	    {
	        get { return (bool)GetValue(IsDontShowAgainSelectedProperty); }
	        set { SetValue(IsDontShowAgainSelectedProperty, value); }
	    }

		public static readonly DependencyProperty GameIDProperty = DependencyProperty.Register("GameID", typeof(string), s_thisType);
	    public string GameID
	    {
	        get { return (string)GetValue(GameIDProperty); }
	        set { SetValue(GameIDProperty, value); }
	    }


		public static readonly DependencyProperty ProcessNameProperty = DependencyProperty.Register("ProcessName", typeof(string), s_thisType);
	    public string ProcessName
	    {
	        get { return (string)GetValue(ProcessNameProperty); }
	        set { SetValue(ProcessNameProperty, value); }
	    }




	    protected override void Invoke(object parameter)
		{
			
		}
		
		
	}
}
