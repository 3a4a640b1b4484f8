using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.Client.Core.Actions
{
    /// <summary>
    /// Sends the text box contents on Enter and reports typing state to the active chat room on
    /// each key.
    /// </summary>
    public sealed class ActionSendMessage : TriggerAction<TextBox>
    {
		public string MessageText
        {
			get { return (string)GetValue(MessageTextProperty); }
			set { SetValue(MessageTextProperty, value); }
		}
        
        public static readonly DependencyProperty MessageTextProperty =
			DependencyProperty.Register("MessageText", typeof(string), typeof(ActionSendMessage));


		protected override void Invoke(object parameter)
        {
            try
            {
                var e = parameter as KeyEventArgs;
                // Carriage returns are stripped so only "\n" separates lines in the sent message.
                string message = this.AssociatedObject.Text.Replace("\r", "");

                // Shift+Enter is left unhandled so the text box inserts a new line instead of
                // sending.
                if (e.Key == Key.Enter && (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
                {
                    e.Handled = true;
                    // A message made only of line breaks is not sent, and the box is kept as it
                    // is.
                    if (message.Length > 0 && message.Replace("\n", "").Length > 0)
                    {
                        BL.LoginSession.Instance.ChatRoomsManager.SendMessageToActiveRoom(message);

                        this.AssociatedObject.Clear();
                    }
                }

                // Numeric range of the Key enum counted as typing keys; other keys fall through to
                // the end-of-message checks.
                if (e.Key > Key.Space && e.Key < Key.Divide)
                {
                    BL.LoginSession.Instance.ChatRoomsManager.SendTypingStateToActiveRoom(eTypingState.Typing);
                }
                else if (e.Key == Key.Escape || (e.Key == Key.Enter && (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift) )
                {
                    BL.LoginSession.Instance.ChatRoomsManager.SendTypingStateToActiveRoom(eTypingState.EndedMessage);
                }
                else if (e.Key == Key.Back && message.Length == 0)
                {
                    BL.LoginSession.Instance.ChatRoomsManager.SendTypingStateToActiveRoom(eTypingState.EndedMessage);
                }
            }
            catch (System.Exception ex)
            {
                Core.WindowErrorMsg.ShowUnexpectedError(null, ex, "Send Message");
            }
        }
    }
}
