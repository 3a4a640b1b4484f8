/*
 * A WPF lookless control with two jobs. While the launcher is operational, it swaps a cover layer
 * and a content layer with fade storyboards as the mouse enters and leaves, and a dispatcher timer
 * delays the return to the cover. A change to the suspended state stops that cycle and plays a
 * transition storyboard instead. It also lets the user drag the parent window by its template's
 * layout root, and a press that barely moves counts as a click, which the view model is told about
 * while suspended. OnApplyTemplate wires all of this outside design time, and DisconnectUI unhooks
 * the handlers and drops the references.
 */
using IxneVia.Client.Core.Managers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels;
using System.Windows.Input;
using IxneVia.Client.Core.Windows;
using System.Windows.Threading;

namespace IxneVia.Client.Core.Controls
{
    public class ControlTeamSpeakLauncher : Control, IUIDisconnectable
    {
        private static readonly Type s_ThisType = typeof(ControlTeamSpeakLauncher);

        public ControlTeamSpeakLauncher() : base() { }

        /// <summary>
        /// Every change of this value runs LauncherOperationalState_Changed, which starts the
        /// suspend or resume storyboards and may schedule the return to the cover.
        /// </summary>
        public static readonly DependencyProperty LauncherOperationalStateProperty = DependencyProperty.Register("LauncherOperationalState",
                                                                                                                               typeof(eTeamSpeakLauncherOperationalState),
                                                                                                                               s_ThisType,
                                                                                                                               new PropertyMetadata(LauncherOperationalState_Changed));
        /// <summary>
        /// Taken from the parent window's BaseWindowVM in initializeWindowDragLogic and null until
        /// then; the mouse-over zone handlers, the click-in-suspended check and
        /// ParentWindowProperties all read it.
        /// </summary>
        private WindowTeamSpeakLauncherViewModel m_LauncherViewModel;
        /// <summary>
        /// The drag handlers write Left and Top through this to move the parent window.
        /// </summary>
        private WindowProperties ParentWindowProperties { get { return m_LauncherViewModel.WindowProperties; } }
        public eTeamSpeakLauncherOperationalState LauncherOperationalState
        {
            get { return (eTeamSpeakLauncherOperationalState)GetValue(LauncherOperationalStateProperty); }
            set { SetValue(LauncherOperationalStateProperty, value); }
        }

        /// <summary>
        /// No change callback is registered, and nothing in this class reads this value; it only
        /// matters to whatever binds to it. The same holds for the four flags below.
        /// </summary>
        public static readonly DependencyProperty IsConnectingToTeamSpeakProperty = DependencyProperty.Register("IsConnectingToTeamSpeak",
                                                                                                                  typeof(bool),
                                                                                                                  s_ThisType);
        public bool IsConnectingToTeamSpeak
        {
            get { return (bool)GetValue(IsConnectingToTeamSpeakProperty); }
            set { SetValue(IsConnectingToTeamSpeakProperty, value); }
        }

        public static readonly DependencyProperty shouldIndicateErrorOnCoverProperty = DependencyProperty.Register("shouldIndicateErrorOnCover",
                                                                                                         typeof(bool),
                                                                                                         s_ThisType);
        public bool shouldIndicateErrorOnCover
        {
            get { return (bool)GetValue(shouldIndicateErrorOnCoverProperty); }
            set { SetValue(shouldIndicateErrorOnCoverProperty, value); }
        }

        public static readonly DependencyProperty ShouldShowErrorMessageWhenSuspendedProperty = DependencyProperty.Register("ShouldShowErrorMessageWhenSuspended",
                                                                                                         typeof(bool),
                                                                                                         s_ThisType);
        public bool ShouldShowErrorMessageWhenSuspended
        {
            get { return (bool)GetValue(ShouldShowErrorMessageWhenSuspendedProperty); }
            set { SetValue(ShouldShowErrorMessageWhenSuspendedProperty, value); }
        }

        public static readonly DependencyProperty ShouldShowErrorOnFullTeamSpeakButtonProperty = DependencyProperty.Register("ShouldShowErrorOnFullTeamSpeakButton",
                                                                                                         typeof(bool),
                                                                                                         s_ThisType);
        public bool ShouldShowErrorOnFullTeamSpeakButton
        {
            get { return (bool)GetValue(ShouldShowErrorOnFullTeamSpeakButtonProperty); }
            set { SetValue(ShouldShowErrorOnFullTeamSpeakButtonProperty, value); }
        }

        public static readonly DependencyProperty ShouldShowErrorOnChannelAndNotificationsButtonsProperty = DependencyProperty.Register("ShouldShowErrorOnChannelAndNotificationsButtons",
                                                                                                         typeof(bool),
                                                                                                         s_ThisType);
        public bool ShouldShowErrorOnChannelAndNotificationsButtons
        {
            get { return (bool)GetValue(ShouldShowErrorOnChannelAndNotificationsButtonsProperty); }
            set { SetValue(ShouldShowErrorOnChannelAndNotificationsButtonsProperty, value); }
        }

        /// <summary>
        /// Elements named in the template; when the mouse enters one, the view model is told which
        /// group of disabled buttons was hovered.
        /// </summary>
        private FrameworkElement m_PART_MouseOverZoneWhenDisabledForButtonFullTeamSpeak;
        private FrameworkElement m_PART_MouseOverZoneWhenDisabledForButtonsChannelAndNotifications;

        static ControlTeamSpeakLauncher()
        {
            // Overriding the default style key lets the theme style registered for this type
            // supply the template with the PART names looked up below.
            FrameworkPropertyMetadata fpm = new FrameworkPropertyMetadata(s_ThisType);
            DefaultStyleKeyProperty.OverrideMetadata(s_ThisType, fpm);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each setup step needs a parent window, template resources or a view model, so none
            // of them runs in the designer.
            if (UIHelper.IsInDesignTime == false)
            {
                // Runs first because it assigns m_LauncherViewModel, which the mouse-over zone
                // handlers and the drag handlers use later.
                initializeWindowDragLogic();
                initializeStoryboards();
                hookToMouseEvents();
                initializeButtonMouseOverZonesForDisabledState();
            }
        }

        /// <summary>
        /// Both zones must be found; if either is missing, neither gets a MouseEnter handler.
        /// </summary>
        private void initializeButtonMouseOverZonesForDisabledState()
        {
            m_PART_MouseOverZoneWhenDisabledForButtonFullTeamSpeak = Template.FindName("PART_MouseOverZoneWhenDisabledForButtonFullTeamSpeak", this) as FrameworkElement;
            m_PART_MouseOverZoneWhenDisabledForButtonsChannelAndNotifications = Template.FindName("PART_MouseOverZoneWhenDisabledForButtonsChannelAndNotifications", this) as FrameworkElement;

            if (m_PART_MouseOverZoneWhenDisabledForButtonFullTeamSpeak != null
                && m_PART_MouseOverZoneWhenDisabledForButtonsChannelAndNotifications != null)
            {
                m_PART_MouseOverZoneWhenDisabledForButtonFullTeamSpeak.MouseEnter += m_PART_MouseOverZoneWhenDisabledForButtonFullTeamSpeak_MouseEnter;
                m_PART_MouseOverZoneWhenDisabledForButtonsChannelAndNotifications.MouseEnter += m_PART_MouseOverZoneWhenDisabledForButtonsChannelAndNotifications_MouseEnter;
            }
        }

        private void m_PART_MouseOverZoneWhenDisabledForButtonFullTeamSpeak_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            m_LauncherViewModel.receiveFeedabckOnButtonFullTSDisabledAndMouseOvered();
        }

        private void m_PART_MouseOverZoneWhenDisabledForButtonsChannelAndNotifications_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            m_LauncherViewModel.receiveFeedbackOnEitherButtonChannelOrNotificationsDisabledAndMouseOvered();
        }

        /// <summary>
        /// The four fade storyboards are private clones; the two state-transition storyboards are
        /// used as found in resources.
        /// </summary>
        private Storyboard m_PART_StoryboardCoverFadeOut, m_PART_StoryboardCoverFadeIn,
                           m_PART_StoryboardContentFadeOut, m_PART_StoryboardContentFadeIn, 
                           m_PART_StoryboardOperationalToSuspended, m_PART_StoryboardSuspendedToOperational;

        /// <summary>
        /// Passed as isControllable to every Begin, which lets GetCurrentState, Stop and Remove act
        /// on the running clocks for this control.
        /// </summary>
        const bool v_IsStoryboardControllable = true;

        /// <summary>
        /// All four fade resources must resolve. Otherwise no storyboard field and no timer is
        /// created, and every later path that checks those fields for null does nothing. Cloning
        /// gives this control its own modifiable copies, so the Completed handlers attached later
        /// do not touch the shared resources.
        /// </summary>
        private void initializeStoryboards()
        {
            var fadeOutCover = TryFindResource("PART_Storyboard_Cover_FadeOut") as Storyboard;
            var fadeInCover = TryFindResource("PART_Storyboard_Cover_FadeIn") as Storyboard;
            var fadeOutContent = TryFindResource("PART_Storyboard_Content_FadeOut") as Storyboard;
            var fadeInContent = TryFindResource("PART_Storyboard_Content_FadeIn") as Storyboard;

            if (fadeOutCover != null && fadeInCover != null && fadeOutContent != null && fadeInContent != null)
            {
                m_PART_StoryboardCoverFadeOut = fadeOutCover.Clone();
                m_PART_StoryboardCoverFadeIn = fadeInCover.Clone();
                m_PART_StoryboardContentFadeOut = fadeOutContent.Clone();
                m_PART_StoryboardContentFadeIn = fadeInContent.Clone();

                m_PART_StoryboardOperationalToSuspended = TryFindResource("PART_Storyboard_OperationalToSuspended") as Storyboard;
                m_PART_StoryboardSuspendedToOperational = TryFindResource("PART_Storyboard_SuspendedToOperational") as Storyboard;

                // Starts with the 2000 ms default interval, and the timer is only started, never
                // repeated: its Tick handler stops it first.
                m_TimerForPostponedContentToCover = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(k_MouseOutToStoryboardContentToCoverInterval_Default) };
                m_TimerForPostponedContentToCover.Tick += m_TimerForPostponedContentToCover_Tick;
            }
        }

        private void hookToMouseEvents()
        {
            this.MouseEnter += ControlTeamSpeakLauncher_MouseEnter;
            this.MouseLeave += ControlTeamSpeakLauncher_MouseLeave;
        }

        /// <summary>
        /// Each flag is set the first time its storyboard is begun. The state checks below test it
        /// first, so GetCurrentState is only asked of a storyboard that has run.
        /// </summary>
        private bool m_WasStoryboard_ContentFadeout_FiredAtLeastOnce = false, m_WasStoryboard_ContentFadein_FiredAtLeastOnce = false,
                     m_WasStoryboard_CoverFadeout_FiredAtLeastOnce = false, m_WasStoryboard_CoverFadein_FiredAtLeastOnce = false,
                     m_WasStoryboard_OperationalToSuspended_FiredAtLeastOnce = false;

        private void ControlTeamSpeakLauncher_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            handleContentAndCoverStoryboards(eTSLauncherStoryboards.CoverToContent);
        }

        /// <summary>
        /// Cancels any pending return to the cover, then picks one of three cases. If the content
        /// is fading out, that fade-out is reversed into a content fade-in. If the cover is fading
        /// back in, it is reversed into a cover fade-out, whose completion fades the content in.
        /// Otherwise the cover fades out, and the content follows when that completes.
        /// </summary>
        private void executeCoverToContentLogic()
        {
            if (m_TimerForPostponedContentToCover.IsEnabled)
            {
                m_TimerForPostponedContentToCover.Stop();
            }

            if (m_WasStoryboard_ContentFadeout_FiredAtLeastOnce == true && m_PART_StoryboardContentFadeOut.GetCurrentState(this) == ClockState.Active)
            {
                m_PART_StoryboardContentFadeOut.Stop(this);
                // Detached so the stopped fade-out cannot start a cover fade-in; the timer tick
                // attaches it again before the next fade-out.
                m_PART_StoryboardContentFadeOut.Completed -= m_PART_StoryboardContentFadeOut_Completed;

                m_PART_StoryboardContentFadeIn.Begin(this, Template, v_IsStoryboardControllable);
                m_WasStoryboard_ContentFadein_FiredAtLeastOnce = true;
                return;
            }
            else if (m_WasStoryboard_CoverFadein_FiredAtLeastOnce == true && m_PART_StoryboardCoverFadeIn.GetCurrentState(this) == ClockState.Active)
            {
                m_PART_StoryboardCoverFadeIn.Stop(this);
                // Removing before adding keeps exactly one subscription no matter how many times
                // this path runs; the same pairing is used throughout.
                m_PART_StoryboardCoverFadeOut.Completed -= m_PART_StoryboardCoverFadeOut_Completed;
                m_PART_StoryboardCoverFadeOut.Completed += m_PART_StoryboardCoverFadeOut_Completed;

                m_PART_StoryboardCoverFadeOut.Begin(this, Template, v_IsStoryboardControllable);
                m_WasStoryboard_CoverFadeout_FiredAtLeastOnce = true;
                return;
            }
            else
            {
                m_PART_StoryboardCoverFadeOut.Completed -= m_PART_StoryboardCoverFadeOut_Completed;
                m_PART_StoryboardCoverFadeOut.Completed += m_PART_StoryboardCoverFadeOut_Completed;
                m_PART_StoryboardCoverFadeOut.Begin(this, Template, v_IsStoryboardControllable);
                m_WasStoryboard_CoverFadeout_FiredAtLeastOnce = true;
            }
        }

        private void ControlTeamSpeakLauncher_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            handleContentAndCoverStoryboards(eTSLauncherStoryboards.ContentToCover);
        }

        /// <summary>
        /// Schedules the return from content to cover without cutting an entry fade short. While
        /// the cover is still fading out, a flag makes its completion arm the content fade-in's
        /// Completed handler. While the content is fading in, that handler starts the timer when
        /// the fade ends. Otherwise the timer starts at once.
        /// </summary>
        private void executeContentToCoverLogic()
        {
            if (m_WasStoryboard_CoverFadeout_FiredAtLeastOnce == true && m_PART_StoryboardCoverFadeOut.GetCurrentState(this) == ClockState.Active)
            {
                // Read and cleared in m_PART_StoryboardCoverFadeOut_Completed.
                m_ShouldBegin_ContentToCoverStoryboard_AfterContentFadeInCompleted = true;
                m_PART_StoryboardCoverFadeOut.Completed -= m_PART_StoryboardCoverFadeOut_Completed;
                m_PART_StoryboardCoverFadeOut.Completed += m_PART_StoryboardCoverFadeOut_Completed;
                return;
            }
            else if (m_WasStoryboard_ContentFadein_FiredAtLeastOnce == true && m_PART_StoryboardContentFadeIn.GetCurrentState(this) == ClockState.Active)
            {
                m_PART_StoryboardContentFadeIn.Completed -= m_PART_StoryboardContentFadeIn_Completed;
                // m_PART_StoryboardContentFadeIn_Completed starts the timer once the content is
                // fully shown.
                m_PART_StoryboardContentFadeIn.Completed += m_PART_StoryboardContentFadeIn_Completed;
                return;
            }
            else
            {
                // Set only by a change to Operational, so after a resume the content stays for
                // 10000 ms instead of 2000 ms; the Tick handler restores the default.
                if (m_ShouldExtended_ContentToCoverInterval_OnNextRun)
                {
                    m_TimerForPostponedContentToCover.Interval = TimeSpan.FromMilliseconds(k_MouseOutToStoryboardContentToCoverInterval_Extended);
                }
                m_TimerForPostponedContentToCover.Start();
            }
        }

        /// <summary>
        /// Mouse enter and leave are ignored unless the state is Operational and the suspend
        /// transition is not running, so hover fades never compete with the suspend storyboard.
        /// </summary>
        private void handleContentAndCoverStoryboards(eTSLauncherStoryboards i_StoryboardType)
        {
            if (LauncherOperationalState == eTeamSpeakLauncherOperationalState.Operational
                && isStoryboardOperationalToSuspendedInProgress == false)
            {
                switch (i_StoryboardType)
                {
                    case eTSLauncherStoryboards.ContentToCover:
                        executeContentToCoverLogic();
                        break;
                    case eTSLauncherStoryboards.CoverToContent:
                        executeCoverToContentLogic();
                        break;
                }
            }
        }

        /// <summary>
        /// Milliseconds between scheduling the return to the cover and the content fade-out: the
        /// default after a mouse leave, and the longer one after a resume.
        /// </summary>
        private const int k_MouseOutToStoryboardContentToCoverInterval_Default = 2000;
        private const int k_MouseOutToStoryboardContentToCoverInterval_Extended = 10000;

        private bool m_ShouldBegin_ContentToCoverStoryboard_AfterContentFadeInCompleted = false;

        private bool m_ShouldExtended_ContentToCoverInterval_OnNextRun = false;

        private DispatcherTimer m_TimerForPostponedContentToCover;

        /// <summary>
        /// Fires once, then stops. For example, if the mouse leaves at time t, the tick at t + 2000
        /// ms begins the content fade-out, and its completion fades the cover in. If the mouse has
        /// come back by then, nothing fades, and the next leave schedules the timer again.
        /// </summary>
        private void m_TimerForPostponedContentToCover_Tick(object sender, EventArgs e)
        {
            m_TimerForPostponedContentToCover.Stop();

            if (m_ShouldExtended_ContentToCoverInterval_OnNextRun)
            {
                m_ShouldExtended_ContentToCoverInterval_OnNextRun = false;
                m_TimerForPostponedContentToCover.Interval = TimeSpan.FromMilliseconds(k_MouseOutToStoryboardContentToCoverInterval_Default);
            }

            // Because of latency issues ue to exec flow, we need to ensure mouse is not over ctrl when we fire the close content
            if (!this.IsMouseOver)
            {
                m_PART_StoryboardContentFadeOut.Completed -= m_PART_StoryboardContentFadeOut_Completed;
                m_PART_StoryboardContentFadeOut.Completed += m_PART_StoryboardContentFadeOut_Completed;
                m_PART_StoryboardContentFadeOut.Begin(this, Template, v_IsStoryboardControllable);
                m_WasStoryboard_ContentFadeout_FiredAtLeastOnce = true;
            }
        }

        private void m_PART_StoryboardCoverFadeOut_Completed(object sender, EventArgs e)
        {
            // A deferred request from executeContentToCoverLogic: the content fade-in now restarts
            // the timer when it finishes. The handler stays attached after that, so later content
            // fade-ins also start the timer.
            if (m_ShouldBegin_ContentToCoverStoryboard_AfterContentFadeInCompleted)
            {
                m_ShouldBegin_ContentToCoverStoryboard_AfterContentFadeInCompleted = false;
                m_PART_StoryboardContentFadeIn.Completed -= m_PART_StoryboardContentFadeIn_Completed;
                m_PART_StoryboardContentFadeIn.Completed += m_PART_StoryboardContentFadeIn_Completed;
            }

            // The content stays hidden if a suspend began while the cover was fading out.
            if (isStoryboardOperationalToSuspendedInProgress == false)
            {
                m_PART_StoryboardContentFadeIn.Begin(this, Template, v_IsStoryboardControllable);
                m_WasStoryboard_ContentFadein_FiredAtLeastOnce = true;
            }
        }

        /// <summary>
        /// Completes the content-to-cover swap by fading the cover in, unless a suspend is in
        /// progress.
        /// </summary>
        private void m_PART_StoryboardContentFadeOut_Completed(object sender, EventArgs e)
        {
            if (isStoryboardOperationalToSuspendedInProgress == false)
            {
                m_PART_StoryboardCoverFadeIn.Begin(this, Template, v_IsStoryboardControllable);
                m_WasStoryboard_CoverFadein_FiredAtLeastOnce = true;
            }
        }

        /// <summary>
        /// Starts the delayed return to the cover once the content is fully visible.
        /// </summary>
        private void m_PART_StoryboardContentFadeIn_Completed(object sender, EventArgs e)
        {
            m_TimerForPostponedContentToCover.Start();
        }

        /// <summary>
        /// True only after the suspend storyboard has been begun and while its clock is still
        /// active; the hover logic and the fade completions check it to hold off.
        /// </summary>
        private bool isStoryboardOperationalToSuspendedInProgress { get { return (m_WasStoryboard_OperationalToSuspended_FiredAtLeastOnce && m_PART_StoryboardOperationalToSuspended.GetCurrentState(this) == ClockState.Active); } }

        /// <summary>
        /// Three independent checks run in order. On Operational, with the mouse away and the timer
        /// and storyboards created, the next timer run is marked as extended and the return to
        /// cover is scheduled, and then the resume storyboard begins. On Suspended, the timer
        /// stops, the fades are removed and the suspend storyboard begins. For example, after a
        /// resume with no fade active, the timer starts at 10000 ms, the content fades out about 10
        /// s later, and the interval goes back to 2000 ms.
        /// </summary>
        private static void LauncherOperationalState_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ControlTeamSpeakLauncher ctrlTSLauncher = d as ControlTeamSpeakLauncher;

            if (ctrlTSLauncher.LauncherOperationalState == eTeamSpeakLauncherOperationalState.Operational && ctrlTSLauncher.IsMouseOver == false
                && ctrlTSLauncher.m_TimerForPostponedContentToCover != null && ctrlTSLauncher.m_PART_StoryboardCoverFadeOut != null)
            {
                // Because of latency issues ue to exec flow, we need to ensure mouse is not over ctrl when we fire the close content
                ctrlTSLauncher.m_ShouldExtended_ContentToCoverInterval_OnNextRun = true;
                ctrlTSLauncher.executeContentToCoverLogic();
            }

            if (ctrlTSLauncher.LauncherOperationalState == eTeamSpeakLauncherOperationalState.Suspended)
            {
                // Clears the hover timer and fade effects before the suspend storyboard starts, so
                // a pending tick or fade cannot run over the suspend visuals.
                ctrlTSLauncher.RemoveTimerAndAllStoryboards();
                if (ctrlTSLauncher.m_PART_StoryboardOperationalToSuspended != null)
                {
                    ctrlTSLauncher.m_PART_StoryboardOperationalToSuspended.Begin(ctrlTSLauncher, ctrlTSLauncher.Template, true);
                    ctrlTSLauncher.m_WasStoryboard_OperationalToSuspended_FiredAtLeastOnce = true;
                }
            }

            if (ctrlTSLauncher.LauncherOperationalState == eTeamSpeakLauncherOperationalState.Operational && ctrlTSLauncher.m_PART_StoryboardSuspendedToOperational != null)
            {
                ctrlTSLauncher.m_PART_StoryboardSuspendedToOperational.Begin(ctrlTSLauncher, ctrlTSLauncher.Template, true);
            }
        }

        private void RemoveTimerAndAllStoryboards()
        {
            // Exceptions are swallowed so the state change still reaches the suspend storyboard. A
            // throw from one Remove skips the removals after it.
            try
            {
                m_TimerForPostponedContentToCover.Stop();
            }
            catch { }
            
            try
            {
                m_PART_StoryboardContentFadeIn.Remove();
                m_PART_StoryboardContentFadeOut.Remove();
                m_PART_StoryboardCoverFadeIn.Remove();
                m_PART_StoryboardCoverFadeOut.Remove();
            }
            catch { }
        }

        /// <summary>
        /// Cursor travel, in the units DPIHelper reports, up to which a press and release counts as
        /// a click rather than a drag.
        /// </summary>
        private const double k_MaxDragDistanceToConsiderAsMouseClick = 3;

        /// <summary>
        /// The template's LayoutRoot panel; a left press anywhere on it outside a Button starts a
        /// drag.
        /// </summary>
        private Panel m_PART_WindowDragPanelArea;

        /// <summary>
        /// Drag state recorded on press, updated on move and zeroed in releaseDrag, so each press
        /// starts with dragDistance at 0.
        /// </summary>
        private double dragDistance,
                      initialHorizontalDragPoisitionOrigin,
                      initialVerticalDragPoisitionOrigin,
                      initialHorizontalDistanceFromWindowOrigin,
                      initialVerticalDistanceFromWindowOrigin;

        private Point cursorPosition;

        /// <summary>
        /// Hooks the press handler only when the LayoutRoot panel, a parent WindowTeamSpeakLauncher
        /// and its view model are all found; otherwise m_LauncherViewModel stays null.
        /// </summary>
        private void initializeWindowDragLogic()
        {
            m_PART_WindowDragPanelArea = Template.FindName("LayoutRoot", this) as Panel;

            if (m_PART_WindowDragPanelArea != null)
            {
                WindowBase parentWindow = TreeHelper.TryFindParent<WindowTeamSpeakLauncher>(this);
                if (parentWindow == null) { return; }
                m_LauncherViewModel = parentWindow.BaseWindowVM as WindowTeamSpeakLauncherViewModel;
                if (m_LauncherViewModel == null) { return; }

                m_PART_WindowDragPanelArea.PreviewMouseLeftButtonDown += m_PART_WindowDragPanelArea_PreviewMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Presses inside a Button go to the button with no drag. Otherwise it records the cursor's
        /// offset from the window origin and the start point, and captures the mouse so moves and
        /// the release reach the panel even off the window. Move and up handlers are attached for
        /// this press only. If the cursor position cannot be read, the recorded values stay at
        /// zero.
        /// </summary>
        private void m_PART_WindowDragPanelArea_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (TreeHelper.TryFindParent<Button>(e.OriginalSource as DependencyObject) != null)
            {
                e.Handled = false;   // workaround for not being able to give focus to children of WindowDragPanelArea
                return;
            }

            if (DPIHelper.GetCursorPos(out cursorPosition, true))
            {
                initialHorizontalDistanceFromWindowOrigin = cursorPosition.X - ParentWindowProperties.Left;
                initialVerticalDistanceFromWindowOrigin = cursorPosition.Y - ParentWindowProperties.Top;
                initialHorizontalDragPoisitionOrigin = cursorPosition.X;
                initialVerticalDragPoisitionOrigin = cursorPosition.Y;
            }

            Mouse.Capture(m_PART_WindowDragPanelArea);

            m_PART_WindowDragPanelArea.PreviewMouseLeftButtonUp += parentWindow_PreviewMouseLeftButtonUp;
            m_PART_WindowDragPanelArea.PreviewMouseMove += parentWindow_PreviewMouseMove;
        }

        private void parentWindow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release within 3 units of the start counts as a click. It is passed to the view
            // model only while suspended; in the operational state it does nothing.
            if (dragDistance <= k_MaxDragDistanceToConsiderAsMouseClick && m_LauncherViewModel.LauncherOperationalState == eTeamSpeakLauncherOperationalState.Suspended)
            {
                m_LauncherViewModel.ClickInSuspendedMode();
            }

            e.Handled = false;
            // Always ends the drag, detaching the per-press handlers and releasing capture.
            releaseDrag();
        }

        /// <summary>
        /// Keeps the grab point under the cursor. For example, with the window at Left 100 and a
        /// press at X 130, the offset is 30, and a move to X 200 sets Left to 170. The window only
        /// moves once the distance from the start has passed 3: a move of (2, 2) gives 2.83 and
        /// nothing moves, while (3, 3) gives 4.24 and it does.
        /// </summary>
        private void parentWindow_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (DPIHelper.GetCursorPos(out cursorPosition, true))
            {
                double initialDistanceFromFirstMovementPositionToWindowOrigin_X = cursorPosition.X - initialHorizontalDistanceFromWindowOrigin;
                double initialDistanceFromFirstMovementPositionToWindowOrigin_Y = cursorPosition.Y - initialVerticalDistanceFromWindowOrigin;

                // Once the distance first exceeds the threshold, it is no longer recomputed, so
                // the window keeps following the cursor even if the cursor returns near the start
                // point.
                if (dragDistance <= k_MaxDragDistanceToConsiderAsMouseClick)
                {
                    dragDistance = Math.Sqrt(Math.Pow(initialHorizontalDragPoisitionOrigin - cursorPosition.X, 2) + Math.Pow(initialVerticalDragPoisitionOrigin - cursorPosition.Y, 2));
                }

                if (dragDistance > k_MaxDragDistanceToConsiderAsMouseClick)
                {
                    ParentWindowProperties.Left = initialDistanceFromFirstMovementPositionToWindowOrigin_X;
                    ParentWindowProperties.Top = initialDistanceFromFirstMovementPositionToWindowOrigin_Y;
                }
            }
        }

        private void releaseDrag()
        {
            m_PART_WindowDragPanelArea.PreviewMouseMove -= parentWindow_PreviewMouseMove;
            m_PART_WindowDragPanelArea.PreviewMouseLeftButtonUp -= parentWindow_PreviewMouseLeftButtonUp;
            Mouse.Capture(null);

            initialHorizontalDistanceFromWindowOrigin = 0;
            initialVerticalDistanceFromWindowOrigin = 0;

            initialHorizontalDragPoisitionOrigin = 0;
            initialVerticalDragPoisitionOrigin = 0;

            dragDistance = 0;
        }

        /// <summary>
        /// Reports no internal children.
        /// </summary>
        public Visual[] GetInternalChildren() { return new Visual[] { }; }

        /// <summary>
        /// Detaches every handler this control attached and nulls the template parts and
        /// storyboards. Template-dependent logic stays inert until OnApplyTemplate runs again. The
        /// timer is not stopped here; its Tick handler is only detached.
        /// </summary>
        public void DisconnectUI()
        {
            if (m_TimerForPostponedContentToCover != null)
            {
                m_TimerForPostponedContentToCover.Tick -= m_TimerForPostponedContentToCover_Tick;
            }
            if (m_PART_MouseOverZoneWhenDisabledForButtonFullTeamSpeak != null)
            {
                m_PART_MouseOverZoneWhenDisabledForButtonFullTeamSpeak.MouseEnter -= m_PART_MouseOverZoneWhenDisabledForButtonFullTeamSpeak_MouseEnter;
                m_PART_MouseOverZoneWhenDisabledForButtonFullTeamSpeak = null;
            }
            if (m_PART_MouseOverZoneWhenDisabledForButtonsChannelAndNotifications != null)
            {
                m_PART_MouseOverZoneWhenDisabledForButtonsChannelAndNotifications.MouseEnter -= m_PART_MouseOverZoneWhenDisabledForButtonsChannelAndNotifications_MouseEnter;
                m_PART_MouseOverZoneWhenDisabledForButtonsChannelAndNotifications = null;
            }
            if (m_PART_StoryboardCoverFadeOut != null)
            {
                m_PART_StoryboardCoverFadeOut.Completed -= m_PART_StoryboardCoverFadeOut_Completed;
                m_PART_StoryboardCoverFadeOut = null;
            }
            if (m_PART_StoryboardContentFadeIn != null)
            {
                m_PART_StoryboardContentFadeIn.Completed -= m_PART_StoryboardContentFadeIn_Completed;
                m_PART_StoryboardContentFadeIn = null;
            }
            if (m_PART_StoryboardContentFadeOut != null)
            {
                m_PART_StoryboardContentFadeOut.Completed -= m_PART_StoryboardContentFadeOut_Completed;
                m_PART_StoryboardContentFadeOut = null;
            }
            if (m_PART_WindowDragPanelArea != null)
            {
                m_PART_WindowDragPanelArea.PreviewMouseLeftButtonDown -= m_PART_WindowDragPanelArea_PreviewMouseLeftButtonDown;
                m_PART_WindowDragPanelArea.PreviewMouseLeftButtonUp -= parentWindow_PreviewMouseLeftButtonUp;
                m_PART_WindowDragPanelArea.PreviewMouseMove -= parentWindow_PreviewMouseMove;
            }
            this.MouseEnter -= ControlTeamSpeakLauncher_MouseEnter;
            this.MouseLeave -= ControlTeamSpeakLauncher_MouseLeave;

            m_PART_StoryboardCoverFadeIn = null;
            m_PART_StoryboardOperationalToSuspended = null;
            m_PART_StoryboardSuspendedToOperational = null;
        }
    }

}
