/*
 * Backs one promotional message that is shown in an embedded browser overlay. Its display info's
 * margin percentages become star-sized grid lengths for the layout. Close, click and script
 * reactions are reported to the PromoLayerManager, together with the whole seconds since the
 * display started. Assigning MessageBrowser hooks the browser, switches marshalling to the
 * browser's dispatcher and navigates to SelectedDisplayInfo.Url, so SelectedDisplayInfo must
 * already be set. A content-ready signal sets IsBrowserContentReady, which raises
 * IsBrowserContentReadyChanged and starts the display timer; MessageDismissed detaches the browser
 * and clears the flag.
 */
namespace IxneVia.Client.Core.ViewModels
{
	using System;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Threading;
	using IxneVia.Client.BL;
	using IxneVia.Client.BL.Managers;
	using IxneVia.Client.CommonUtils.SharedFramework;
	using IxneVia.Client.Core.Commands;
	using IxneVia.Client.Core.Controls;
	using IxneVia.Client.Core.Data;
	using IxneVia.Client.Core.ODKv2;
	using IxneVia.BL.Interfaces.Web;
	using IxneVia.BL.Interfaces.Enums;

	public class PromoLayerMessageViewModel : DependencyObject
	{
		#region ctor
		public PromoLayerMessageViewModel(PromotionsMessage i_message)
		{
			// Starts as the application dispatcher and is replaced by the browser's dispatcher
			// once a browser is attached.
			m_Dispatcher = Application.Current.Dispatcher;

			Message = i_message;

			CommandCloseButtonClicked = new RelayCommand(CommandCloseButtonClickedExecuted);
			CommandMessageClicked = new RelayCommand(CommandMessageClickedExecuted);
		}
		#endregion
		#region dependencies
		private static readonly Type s_ThisType = typeof(PromoLayerMessageViewModel);

		public static readonly DependencyProperty CommandMessageClickedProperty =
			DependencyProperty.Register("CommandMessageClicked", typeof(ICommand), s_ThisType);
		public static readonly DependencyProperty CommandCloseButtonClickedProperty =
			DependencyProperty.Register("CommandCloseButtonClicked", typeof(ICommand), s_ThisType);

		public static readonly DependencyProperty MessageBrowserProperty =
			DependencyProperty.Register("MessageBrowser", typeof(ControlBrowserView), s_ThisType, new PropertyMetadata(messageBrowser_PropertyChanged));
		public static readonly DependencyProperty IsBrowserContentReadyProperty =
			DependencyProperty.Register("IsBrowserContentReady", typeof(Boolean), s_ThisType, new PropertyMetadata(IsBrowserContentReady_PropertyChanged));

		public static readonly DependencyProperty HorizontalMarginGridLengthProperty =
			DependencyProperty.Register("HorizontalMarginGridLength", typeof(GridLength), s_ThisType);
		public static readonly DependencyProperty HorizontalDisplayAreaGridLengthProperty =
			DependencyProperty.Register("HorizontalDisplayAreaGridLength", typeof(GridLength), s_ThisType);
		public static readonly DependencyProperty VerticalMarginGridLengthProperty =
			DependencyProperty.Register("VerticalMarginGridLength", typeof(GridLength), s_ThisType);
		public static readonly DependencyProperty VerticalDisplayAreaGridLengthProperty =
			DependencyProperty.Register("VerticalDisplayAreaGridLength", typeof(GridLength), s_ThisType);
		#endregion
		#region ViewModel properties
		public PromotionsMessage Message { get; private set; }

		private PromotionsMessageDisplayInfo m_SelectedDisplayInfo;
		public PromotionsMessageDisplayInfo SelectedDisplayInfo
		{
			get { return m_SelectedDisplayInfo; }
			set
			{
				m_SelectedDisplayInfo = value;
				if (m_SelectedDisplayInfo != null)
				{
					// A null value is stored but leaves the four grid lengths at their previous
					// values.
					computeMessageAreaGridLengths(m_SelectedDisplayInfo.HorizontalMarginPercentage, m_SelectedDisplayInfo.VerticalMarginPercentage);
				}
			}
		}

		/// <summary>
		/// Stays null until StartedDisplay runs, so any interaction before content is ready reports
		/// a duration of 0.
		/// </summary>
		private TimingToken m_StartedDisplayTimestamp;
		/// <summary>
		/// Once a click or reaction has been reported, later Close and Click reports send null
		/// instead of a true/false reaction, so a positive or negative response is sent at most
		/// once through those paths.
		/// </summary>
		private Boolean m_Clicked = false;

		public ePromoLayerMessageStatus Status { get; set; }

		public AddOnViewModel ActionRelatedInfo_AddOnViewModel { get; set; }
		#endregion
		#region actions
		public void StartedDisplay()
		{
			// Records the start time used by every duration calculation and tells the promotions
			// manager the message was viewed; it runs on each content-ready signal.
			m_StartedDisplayTimestamp = LoginSession.Instance.TimingManager.CurrentTime;

			LoginSession.Instance.PromotionsManager.NotifyMessageViewed(Message);
		}

		public ICommand CommandMessageClicked
		{
			get { return (ICommand)GetValue(CommandMessageClickedProperty); }
			set { SetValue(CommandMessageClickedProperty, value); }
		}

		public ICommand CommandCloseButtonClicked
		{
			get { return (ICommand)GetValue(CommandCloseButtonClickedProperty); }
			set { SetValue(CommandCloseButtonClickedProperty, value); }
		}

		private void CommandCloseButtonClickedExecuted()
		{
			Int32 durationInSeconds = 0;
			if (m_StartedDisplayTimestamp != null)
			{
				// The cast truncates, so a message closed 12.7 seconds after display reports 12.
				durationInSeconds = (Int32)(LoginSession.Instance.TimingManager.CurrentTime - m_StartedDisplayTimestamp).TotalSeconds;
			}
			// Reports false, meaning dismissed without interest, only if the user never clicked;
			// after a click the reaction is null.
			this.PromoLayerManager.NotifyMessageInteracted(this, "Close", durationInSeconds, m_Clicked ? (Boolean?)null : false);
		}

		private void CommandMessageClickedExecuted()
		{
			Int32 durationInSeconds = 0;
			if (m_StartedDisplayTimestamp != null)
			{
				durationInSeconds = (Int32)(LoginSession.Instance.TimingManager.CurrentTime - m_StartedDisplayTimestamp).TotalSeconds;
			}
			// The first click reports true; m_Clicked is set afterwards so that this report still
			// carries the value.
			this.PromoLayerManager.NotifyMessageInteracted(this, "Click", durationInSeconds, m_Clicked ? (Boolean?)null : true);
			m_Clicked = true;
		}

		private Dispatcher m_Dispatcher;

		private void registerJavaScriptListener()
		{
			MessageBrowser.FinishLoading += new EventHandler<NewLoadingEventArgs>(MessageBrowser_FinishLoading);
			// From here on, PromotionReaction and NotifyContentReady marshal onto the thread that
			// owns the browser.
			m_Dispatcher = MessageBrowser.Dispatcher;
			// The bridge object is given the browser, the name "IxneviaPromotion" and this view
			// model; no reference to it is kept here.
			IxneviaPromotions ixneviaPromotion = new IxneviaPromotions(this.MessageBrowser, "IxneviaPromotion", this);
			// Throws if SelectedDisplayInfo is null, which is why it has to be assigned before
			// MessageBrowser.
			MessageBrowser.NavigateTo(SelectedDisplayInfo.Url);

		}

		private void MessageBrowser_FinishLoading(object sender, NewLoadingEventArgs e)
		{
			bool t_bIsMainFrame = e.IsMainFrame;

		}
		public void PromotionReaction(bool reaction)
		{
			// A call from another thread is re-run synchronously on the dispatcher, and the
			// original call returns without doing the work itself.
			if (!m_Dispatcher.CheckAccess())
			{
				m_Dispatcher.Invoke(new Action<bool>(PromotionReaction), reaction);
				return;
			}
			Int32 durationInSeconds = 0;
			if (m_StartedDisplayTimestamp != null)
			{
				durationInSeconds = (Int32)(LoginSession.Instance.TimingManager.CurrentTime - m_StartedDisplayTimestamp).TotalSeconds;
			}
			// This path passes the reaction through unchanged even after an earlier click, unlike
			// the Close, Click and callback paths.
			this.PromoLayerManager.NotifyMessageInteracted(this, "Click", durationInSeconds, (Boolean?)reaction);
			m_Clicked = true;
		}
		public void NotifyContentReady()
		{
			if (!m_Dispatcher.CheckAccess())
			{
				m_Dispatcher.Invoke(new Action(NotifyContentReady));
				return;
			}
			IsBrowserContentReady = true;
			// The flag is set first, and then the timer starts and the viewed notification is
			// sent; repeated calls restart the timer.
			StartedDisplay();
		}
		private void i_Browser_Callback(String i_ObjectName, String i_FunctionName, object[] i_Parameters)
		{
			if (!MessageBrowser.Dispatcher.CheckAccess())
			{
				MessageBrowser.Dispatcher.Invoke(new Action<string, string, object[]>(i_Browser_Callback), new object[] { i_ObjectName, i_FunctionName, i_Parameters });
				return;
			}
			// Dispatches on the script function name. A reaction is only handled when it has
			// exactly one Boolean argument; any other name or argument shape is ignored.
			if (k_NotifyContentReadyName.Equals(i_FunctionName))
			{
				IsBrowserContentReady = true;
				StartedDisplay();
			}
			else if (k_PromotionReactionName.Equals(i_FunctionName) && i_Parameters.Length == 1
				&& i_Parameters[0] is Boolean)
			{
				Int32 durationInSeconds = 0;
				if (m_StartedDisplayTimestamp != null)
				{
					durationInSeconds = (Int32)(LoginSession.Instance.TimingManager.CurrentTime - m_StartedDisplayTimestamp).TotalSeconds;
				}
				// The first reaction carries the script's Boolean; later ones send null.
				this.PromoLayerManager.NotifyMessageInteracted(this, "Click", durationInSeconds, m_Clicked ? (Boolean?)null : (Boolean)i_Parameters[0]);
				m_Clicked = true;
			}
		}

		private void unregisterJavaScriptListener()
		{
			MessageBrowser.OnRunJavascriptCallback -= new RunJavascriptCallback(i_Browser_Callback);
		}

		public ControlBrowserView MessageBrowser
		{
			get { return (ControlBrowserView)GetValue(MessageBrowserProperty); }
			set { SetValue(MessageBrowserProperty, value); }
		}
		private static void messageBrowser_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PromoLayerMessageViewModel __this = d as PromoLayerMessageViewModel;
			// Only a non-null browser is registered; clearing the property, as MessageDismissed
			// does, does nothing here.
			if (__this.MessageBrowser != null)
			{
				__this.registerJavaScriptListener();
			}
		}

		public event Action<Boolean> IsBrowserContentReadyChanged;
		public void FireIsBrowserContentReadyChanged()
		{
			if (IsBrowserContentReadyChanged != null)
			{
				// Handlers receive the flag's current value rather than the old one.
				IsBrowserContentReadyChanged(IsBrowserContentReady);
			}
		}
		private static void IsBrowserContentReady_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PromoLayerMessageViewModel __this = d as PromoLayerMessageViewModel;
			// WPF calls this only when the value actually changes, so setting true twice raises
			// the event once.
			__this.FireIsBrowserContentReadyChanged();
		}
		public Boolean IsBrowserContentReady
		{
			get { return (Boolean)GetValue(IsBrowserContentReadyProperty); }
			set { SetValue(IsBrowserContentReadyProperty, value); }
		}

		public void MessageDismissed()
		{
			// The check skips unregistering when no browser was ever attached.
			if (this.MessageBrowser != null)
			{
				unregisterJavaScriptListener();
				this.MessageBrowser = null;
			}
			// If the flag was true, this raises IsBrowserContentReadyChanged(false).
			IsBrowserContentReady = false;
		}

		private const String k_IxneviaObjectName = "Ixnevia";
		private const String k_NotifyContentReadyName = "NotifyContentReady";
		private const String k_PromotionReactionName = "PromotionReaction";
		#endregion
		#region view dependencies
		public GridLength HorizontalMarginGridLength
		{
			get { return (GridLength)GetValue(HorizontalMarginGridLengthProperty); }
			set { SetValue(HorizontalMarginGridLengthProperty, value); }
		}

		public GridLength HorizontalDisplayAreaGridLength
		{
			get { return (GridLength)GetValue(HorizontalDisplayAreaGridLengthProperty); }
			set { SetValue(HorizontalDisplayAreaGridLengthProperty, value); }
		}

		public GridLength VerticalMarginGridLength
		{
			get { return (GridLength)GetValue(VerticalMarginGridLengthProperty); }
			set { SetValue(VerticalMarginGridLengthProperty, value); }
		}

		public GridLength VerticalDisplayAreaGridLength
		{
			get { return (GridLength)GetValue(VerticalDisplayAreaGridLengthProperty); }
			set { SetValue(VerticalDisplayAreaGridLengthProperty, value); }
		}

		private void computeMessageAreaGridLengths(Int32 i_HorizontalMarginPercentage, Int32 i_VerticalMarginPercentage)
		{
			// Each margin takes its percentage as a star weight and the display area takes the
			// rest. For example, 10 gives columns of 10*, 80* and 10*. A value above 50 makes the
			// display weight negative, and the GridLength constructor then throws.
			HorizontalMarginGridLength = new GridLength(i_HorizontalMarginPercentage, GridUnitType.Star);
			HorizontalDisplayAreaGridLength = new GridLength(100 - (i_HorizontalMarginPercentage * 2), GridUnitType.Star);
			VerticalMarginGridLength = new GridLength(i_VerticalMarginPercentage, GridUnitType.Star);
			VerticalDisplayAreaGridLength = new GridLength(100 - (i_VerticalMarginPercentage * 2), GridUnitType.Star);
		}
		#endregion
		#region PromoLayerManager
		/// <summary>
		/// Looked up on each access from the application-wide model rather than cached.
		/// </summary>
		public PromoLayerManager PromoLayerManager
		{
			get { return ApplicationDataManager.Instance.ApplicationModel.PromoLayerManager; }
		}
		#endregion
	}
}
