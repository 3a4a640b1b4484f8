using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils.Taskbar;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Facades;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ViewModels;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace IxneVia.Client.Core.Windows
{
	public class WindowMediaRecorder : WindowBase, System.Windows.Markup.IComponentConnector
	{
		public static readonly Type s_ThisType = typeof(WindowMediaRecorder);

		private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

		public static readonly DependencyProperty ExpansionStateProperty = DependencyProperty.Register("ExpansionState", typeof(eWindowExpansionState), s_ThisType, new PropertyMetadata(eWindowExpansionState.Collapsed, ExpansionStateChanged));

		private DispatcherTimer m_TimerToCollapse;

		private bool m_IsClosing;

		private Storyboard m_currentRecorderPanelTransition;

		private eRecorderPanelsState m_RecorderPanelsState = eRecorderPanelsState.None;

		internal WindowMediaRecorder Video_Capture;

		internal System.Windows.Controls.Canvas PART_Root;

		internal VisualStateGroup ExpansionStates;

		internal VisualState Collapsed;

		internal VisualState Normal;

		internal VisualStateGroup RecorderPanelsStates;

		internal VisualState None;

		internal VisualState Handle;

		internal VisualState Ticker;

		internal System.Windows.Shapes.Rectangle HotzoneRectangle;

		internal System.Windows.Controls.Grid RecorderContainer;

		internal System.Windows.Controls.Grid RecordingControls;

		internal System.Windows.Controls.Primitives.Thumb PART_WindowDragArea;

		internal ButtonWithExtendedProperties _ButtonOpenMediaPlayer;

		internal RecordingButton _BtnRecord;

		internal ButtonWithExtendedProperties _ButtonCaptureSettings;

		internal ButtonWithExtendedProperties _BtnTakeScreenshot;

		internal System.Windows.Controls.Grid HandleAndTickerCutter;

		internal System.Windows.Controls.Button HandlePanel;

		internal ButtonWithExtendedProperties ControlMessageTickerButton;

		internal ControlMessageTicker ControlMessageTicker;

		internal System.Windows.Controls.Canvas ExtraButtonsCanvas;

		internal System.Windows.Controls.Border ExtraButtonsBorder;

		internal System.Windows.Controls.Button _ButtonCloseMediaRecorder;

		internal System.Windows.Controls.Button _ButtonMinimizeGameCapture;

		private bool _contentLoaded;

		public WindowMediaRecorderViewModel ViewModel => (WindowMediaRecorderViewModel)base.DataContext;

		public eWindowExpansionState ExpansionState
		{
			get
			{
				return (eWindowExpansionState)GetValue(ExpansionStateProperty);
			}
			set
			{
				SetValue(ExpansionStateProperty, value);
			}
		}

		public eRecorderPanelsState RecorderPanelsState
		{
			get
			{
				return m_RecorderPanelsState;
			}
			set
			{
				eRecorderPanelsState recorderPanelsState = m_RecorderPanelsState;
				eRecorderPanelsState recorderPanelsState2 = m_RecorderPanelsState = value;
				if (recorderPanelsState != recorderPanelsState2)
				{
					changeRecorderPanelsState(recorderPanelsState, recorderPanelsState2);
				}
			}
		}

		private bool m_IsRecorderPanelTransitionInProgress { get; set; }

		public WindowMediaRecorder()
		{
			InitializeComponent();
			InitTimerToCollapse();
			updateButtonsVisibilityByWidgetMediaMode();
			ViewModel.ShouldExpand += ViewModel_ShouldExpand;
			base.IsVisibleChanged += WindowMediaRecorder_IsVisibleChanged;
			base.Closing += WindowMediaRecorder_Closing;
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;
		}

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "WidgetMediaMode")
			{
				updateButtonsVisibilityByWidgetMediaMode();
			}
		}

		private void updateButtonsVisibilityByWidgetMediaMode()
		{
			switch (ViewModel.WidgetMediaMode)
			{
			case eMediaPlayerMediaType.Video:
				_BtnTakeScreenshot.Visibility = Visibility.Collapsed;
				_BtnRecord.Visibility = Visibility.Visible;
				break;
			case eMediaPlayerMediaType.Picture:
				_BtnTakeScreenshot.Visibility = Visibility.Visible;
				_BtnRecord.Visibility = Visibility.Collapsed;
				break;
			}
		}

		private void ViewModel_ShouldExpand(object sender, EventArgs e)
		{
			Expand();
		}

		private void WindowMediaRecorder_OnLoaded(object i_Sender, RoutedEventArgs i_E)
		{
			CommonWindowsManager.RemoveWindowFromTaskBarAndAltTab(this);
			hookToMessageTickerEvents();
			handleExpansionStateChanged(ExpansionState);
			DependencyPropertyDescriptor.FromProperty(WindowMediaRecorderViewModel.ShouldRecordWindowProperty, typeof(WindowMediaRecorderViewModel)).AddValueChanged(ViewModel, ViewModel_ShouldRecordWindowChangedCallback);
			updateStreamingModeByViewModel();
		}

		private void ViewModel_ShouldRecordWindowChangedCallback(object sender, EventArgs e)
		{
			updateStreamingModeByViewModel();
		}

		private void updateStreamingModeByViewModel()
		{
			eStreamingMode mode = (ViewModel.ShouldRecordWindow ? eStreamingMode.AlwaysStream : eStreamingMode.NeverStream);
			CommonWindowsManager.SetWindowStreamingMode(this, mode);
		}

		private void InitTimerToCollapse()
		{
			m_TimerToCollapse = new DispatcherTimer
			{
				Interval = TimeSpan.FromSeconds(2.0)
			};
			m_TimerToCollapse.Tick += m_TimerToCollapse_Tick;
		}

		private void hookToMessageTickerEvents()
		{
			ControlMessageTicker.PropertyChanged += ControlMessageTicker_PropertyChanged;
		}

		private void unhookFromMessageTickerEvents()
		{
			ControlMessageTicker.PropertyChanged -= ControlMessageTicker_PropertyChanged;
		}

		private void ControlMessageTicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsTickerIdle")
			{
				computeRecorderPanelState();
			}
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged(e);
			if (base.Top != 0.0)
			{
				base.Top = 0.0;
			}
		}

		private void _BtnRecord_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.RecordingTogglingRequested();
		}

		private void _BtnTakeScreenshot_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.CaptureScreenRequested();
		}

		private void _ButtonCloseMediaRecorder_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void WindowMediaRecorder_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			bool isWindowShown = (bool)e.NewValue && ViewModel.IsControlByIxnevia;
			AppCenter.Instance.MediaRecorderManager.SetIsMediaRecorderWindowShown(isWindowShown);
			if (isWindowShown)
			{
				PART_Root.ClearValue(UIElement.VisibilityProperty);
			}
		}

		public override void HideWindow()
		{
			PART_Root.SetValue(UIElement.VisibilityProperty, Visibility.Hidden);
			base.Dispatcher.BeginInvoke((Action)delegate
			{
				base.HideWindow();
				Collapse();
			}, DispatcherPriority.Background, Array.Empty<object>());
		}

		private void _ButtonCaptureSettings_Click(object sender, RoutedEventArgs e)
		{
			SettingsAppFacade.OpenCaptureTab(Ixnevia.Extensions.LaunchAppParameters.OriginCaller.Settings.CaptureApp, null);
		}

		public static void ExpansionStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as WindowMediaRecorder).handleExpansionStateChanged((d as WindowMediaRecorder).ExpansionState);
		}

		private void handleExpansionStateChanged(eWindowExpansionState i_TargetExpansionState)
		{
			VisualStateManager.GoToElementState(PART_Root, i_TargetExpansionState.ToString(), useTransitions: false);
			computeRecorderPanelState();
			m_TimerToCollapse.Stop();
		}

		public void Expand()
		{
			if (!ViewModel.IsBLInitialized)
			{
				return;
			}
			if (ViewModel.RecorderState != 0 && !ViewModel.IsControlByIxnevia)
			{
				return;
			}
			m_TimerToCollapse.Stop();
			if (ExpansionState != eWindowExpansionState.Normal)
			{
				ExpansionState = eWindowExpansionState.Normal;
			}
			else
			{
				m_TimerToCollapse.Start();
			}
		}

		public void Collapse()
		{
			m_TimerToCollapse.Stop();
			ExpansionState = eWindowExpansionState.Collapsed;
		}

		private void StoryboardExpansionState_Normal_Completed(object sender, EventArgs e)
		{
			if (!PART_Root.IsMouseOver)
			{
				m_TimerToCollapse.Start();
			}
		}

		private void PART_Root_MouseEnter(object sender, MouseEventArgs e)
		{
			if (ViewModel.IsBLInitialized)
			{
				m_TimerToCollapse.Stop();
			}
		}

		private void PART_Root_MouseLeave(object sender, MouseEventArgs e)
		{
			if (base.IsVisible && ViewModel.IsBLInitialized)
			{
				m_TimerToCollapse.Start();
			}
		}

		private void m_TimerToCollapse_Tick(object sender, EventArgs e)
		{
			Collapse();
		}

		private void changeRecorderPanelsState(eRecorderPanelsState i_OldState, eRecorderPanelsState i_newState)
		{
			if (m_currentRecorderPanelTransition != null)
			{
				m_currentRecorderPanelTransition.Completed -= OnCurrentTransitionCompleted;
			}
			if (m_IsClosing)
			{
				return;
			}
			string resourceKey = $"StoryboardRecorderPanelsState_{i_OldState}_To_{i_newState}";
			m_currentRecorderPanelTransition = TryFindResource(resourceKey) as Storyboard;
			if (m_currentRecorderPanelTransition != null)
			{
				m_currentRecorderPanelTransition.Completed += OnCurrentTransitionCompleted;
				m_IsRecorderPanelTransitionInProgress = true;
				m_currentRecorderPanelTransition.Begin(this);
			}
			else
			{
				VisualStateManager.GoToElementState(PART_Root, i_newState.ToString(), useTransitions: false);
			}
		}

		private void OnCurrentTransitionCompleted(object sender, EventArgs e)
		{
			if (!base.IsLoaded)
			{
				s_Logger.LogWarning("OnCurrentTransitionCompleted called when window isn't loaded");
				return;
			}
			m_currentRecorderPanelTransition.Completed -= OnCurrentTransitionCompleted;
			m_IsRecorderPanelTransitionInProgress = false;
			VisualStateManager.GoToElementState(PART_Root, RecorderPanelsState.ToString(), useTransitions: false);
		}

		private void computeRecorderPanelState()
		{
			if (!ControlMessageTicker.IsTickerIdle)
			{
				RecorderPanelsState = eRecorderPanelsState.Ticker;
			}
			else if (ExpansionState == eWindowExpansionState.Collapsed)
			{
				RecorderPanelsState = eRecorderPanelsState.Handle;
			}
			else if (ExpansionState == eWindowExpansionState.Normal)
			{
				RecorderPanelsState = eRecorderPanelsState.None;
			}
		}

		private void WindowMediaRecorder_Closing(object sender, CancelEventArgs e)
		{
			m_IsClosing = true;
			if (m_currentRecorderPanelTransition != null)
			{
				m_currentRecorderPanelTransition.Completed -= OnCurrentTransitionCompleted;
			}
		}

		protected override void CleanUp()
		{
			ViewModel.ShouldExpand -= ViewModel_ShouldExpand;
			ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
			DependencyPropertyDescriptor.FromProperty(WindowMediaRecorderViewModel.ShouldRecordWindowProperty, typeof(WindowMediaRecorderViewModel)).RemoveValueChanged(ViewModel, ViewModel_ShouldRecordWindowChangedCallback);
			unhookFromMessageTickerEvents();
			base.CleanUp();
		}

		private void WindowMediaRecorder_OnClosed(object i_Sender, EventArgs i_E)
		{
			ViewModel.StopRecording();
			ExpansionState = eWindowExpansionState.Collapsed;
		}

		private void HandlePanel_Click(object sender, RoutedEventArgs e)
		{
			Expand();
		}

		private void ControlMessageTickerButton_Click(object sender, RoutedEventArgs e)
		{
			Expand();
		}

		protected override TaskbarWindowOptions GetWindowTaskbarOptions()
		{
			string extensionUID = "lnhebboianabbebhnpoodokcdcnmikacoeijpjfe";
			return new TaskbarWindowOptions
			{
				UID = extensionUID,
				Name = "Ixnevia Video Capture",
				IconPath = LoginSession.Instance.ExtensionDataManager.GetExtension(extensionUID)?.TaskbarIcon
			};
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocater = new Uri("/IxneVia.Client.Core;component/windows/windowmediarecorder.xaml", UriKind.Relative);
				Application.LoadComponent(this, resourceLocater);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate _CreateDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				Video_Capture = (WindowMediaRecorder)target;
				Video_Capture.Loaded += WindowMediaRecorder_OnLoaded;
				Video_Capture.Closed += WindowMediaRecorder_OnClosed;
				break;
			case 2:
				((Storyboard)target).Completed += StoryboardExpansionState_Normal_Completed;
				break;
			case 3:
				PART_Root = (System.Windows.Controls.Canvas)target;
				PART_Root.MouseEnter += PART_Root_MouseEnter;
				PART_Root.MouseLeave += PART_Root_MouseLeave;
				break;
			case 4:
				ExpansionStates = (VisualStateGroup)target;
				break;
			case 5:
				Collapsed = (VisualState)target;
				break;
			case 6:
				Normal = (VisualState)target;
				break;
			case 7:
				RecorderPanelsStates = (VisualStateGroup)target;
				break;
			case 8:
				None = (VisualState)target;
				break;
			case 9:
				Handle = (VisualState)target;
				break;
			case 10:
				Ticker = (VisualState)target;
				break;
			case 11:
				HotzoneRectangle = (System.Windows.Shapes.Rectangle)target;
				break;
			case 12:
				RecorderContainer = (System.Windows.Controls.Grid)target;
				break;
			case 13:
				RecordingControls = (System.Windows.Controls.Grid)target;
				break;
			case 14:
				PART_WindowDragArea = (System.Windows.Controls.Primitives.Thumb)target;
				break;
			case 15:
				_ButtonOpenMediaPlayer = (ButtonWithExtendedProperties)target;
				break;
			case 16:
				_BtnRecord = (RecordingButton)target;
				break;
			case 17:
				_ButtonCaptureSettings = (ButtonWithExtendedProperties)target;
				break;
			case 18:
				_BtnTakeScreenshot = (ButtonWithExtendedProperties)target;
				break;
			case 19:
				HandleAndTickerCutter = (System.Windows.Controls.Grid)target;
				break;
			case 20:
				HandlePanel = (System.Windows.Controls.Button)target;
				HandlePanel.Click += HandlePanel_Click;
				break;
			case 21:
				ControlMessageTickerButton = (ButtonWithExtendedProperties)target;
				break;
			case 22:
				ControlMessageTicker = (ControlMessageTicker)target;
				break;
			case 23:
				ExtraButtonsCanvas = (System.Windows.Controls.Canvas)target;
				break;
			case 24:
				ExtraButtonsBorder = (System.Windows.Controls.Border)target;
				break;
			case 25:
				_ButtonCloseMediaRecorder = (System.Windows.Controls.Button)target;
				_ButtonCloseMediaRecorder.Click += _ButtonCloseMediaRecorder_Click;
				break;
			case 26:
				_ButtonMinimizeGameCapture = (System.Windows.Controls.Button)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
