/*
 * Reveals the comment text box inside a bound control's template and moves keyboard focus into it.
 * Invoke looks up the template part named PART_PostComment and makes it visible. It then starts a
 * one-shot 100 ms dispatcher timer whose tick stops the timer and calls Focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.FacebookAdapters;
using IxneVia.Client.BL.GoogleAdapters;
using IxneVia.Client.BL.MMORPGAdapters;
using IxneVia.Client.BL.vKontakteAdapters;

namespace IxneVia.Client.Core.Actions
{

    public class ActionFocusWriteACommentBox: TriggerAction<UIElement>
	{
	    private static readonly Type s_thisType = typeof(ActionFocusWriteACommentBox);

	    private DispatcherTimer m_FocusTimer = new DispatcherTimer();

        public static readonly DependencyProperty FeedItemFacebookCommentsProperty = DependencyProperty.Register("FeedItemFacebookComments", typeof(Control), s_thisType);
	    public Control FeedItemFacebookComments
	    {
	        get { return (Control)GetValue(FeedItemFacebookCommentsProperty); }
	        set { SetValue(FeedItemFacebookCommentsProperty, value); }
	    }
	    

		protected override void Invoke(object parameter)
		{
			try
			{
                // FindName returns null when the part is missing or the template is not applied,
                // and the as cast gives null for a non-TextBox, so both cases skip silently. A
                // null bound control throws and lands in the catch.
                TextBox TextBoxWriteAComment = FeedItemFacebookComments.Template.FindName("PART_PostComment", FeedItemFacebookComments) as TextBox;

                if (TextBoxWriteAComment != null)
                {
                    TextBoxWriteAComment.Visibility = System.Windows.Visibility.Visible;
                    m_FocusTimer = new DispatcherTimer();
                    m_FocusTimer.Interval = TimeSpan.FromMilliseconds(100);
                    // Focus is deferred so the dispatcher can process the visibility change first.
                    // The handler stops its own timer, so it fires once.
                    m_FocusTimer.Tick += (obj, e) =>
                    {
                        ((DispatcherTimer)obj).Stop();
                        TextBoxWriteAComment.Focus();
                    };
                    m_FocusTimer.Start();
                }		      
			}
			catch (Exception exception)
			{
				WindowErrorMsg.ShowUnexpectedError(null, exception, "ActionFocusWriteACommentBox");
			}
		}
	}
}
