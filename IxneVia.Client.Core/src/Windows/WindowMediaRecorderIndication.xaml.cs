/*
 * Drives a non-activating recording indicator window by starting named storyboards from the
 * window's own resources. The view model's State is mapped in refreshState to four visibility
 * flags for the root, timer, message and screenshot symbol. Each setter compares the flag against
 * its cached field, so a Show or Hide storyboard starts only when a flag flips. Other view model
 * notifications re-lay out the grid for left or right alignment, move LayoutRoot's transform
 * origin to the aligned corner, and toggle the preloader storyboards. After Loaded, a
 * value-changed hook on the ShouldRecordWindow dependency property keeps the window's streaming
 * mode in sync, and CleanUp removes both subscriptions.
 */
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils.Taskbar;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Kernel32;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace IxneVia.Client.Core.Windows
{
    [SuppressMessage("Style", "IDE0001:Simplify Names", Justification = "<Pending>")]
    [SuppressMessage("ReSharper", "AccessToStaticMemberViaDerivedType")]
    [SuppressMessage("Style", "IDE0008:Use explicit type", Justification = "<Pending>")]
    public partial class WindowMediaRecorderIndication : WindowBase
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Last applied visibility of each part. All start false, so the first refreshState starts
        /// Show storyboards only for the parts the current State needs.
        /// </summary>
        private bool m_ShouldShowRoot;
        private bool m_ShouldShowTimer;
        private bool m_ShouldShowMessage;
        private bool m_ShouldShowCamera;
        /// <summary>
        /// Whether State was anything but Invisible at the last State notification; this is used to
        /// detect the transition into visibility that triggers the splash.
        /// </summary>
        private bool m_IsStateVisible;

        /// <summary>
        /// Null when DataContext is not a WindowMediaRecorderIndicationViewModel. The constructor
        /// dereferences it right after InitializeComponent, so the DataContext must already be set
        /// by then or construction throws.
        /// </summary>
        public IxneVia.Client.Core.ViewModels.WindowMediaRecorderIndicationViewModel ViewModel =>
                DataContext as ViewModels.WindowMediaRecorderIndicationViewModel;

        public WindowMediaRecorderIndication()
        {
            InitializeComponent();

            // Avoid immediate activation while showing recording indicator window, to allow immediate
            // recording + typing sequence w/o focus switching
            ShowActivated = false;

            Loaded += WindowMediaRecorderIndication_Loaded;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // m_IsStateVisible is not set here, so if State is already visible at construction,
            // the first State notification afterwards still counts as a first show and runs the
            // splash.
            refreshState(isFirstShow: false);
            refreshHorizontalAlignment();
            refreshLayoutRootTransformOrigin();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Read-modify-write of the extended window style keeps the existing bits and adds
            // WS_EX_TRANSPARENT, the Win32 style for letting mouse hits fall through to windows
            // beneath. The HWND exists only from OnSourceInitialized on.
            var handle = new WindowInteropHelper(this).Handle;
            int exStyle = Kernel32Wrapper.GetWindowLong(handle, Kernel32Wrapper.GWL_EXSTYLE);
            exStyle |= Kernel32Wrapper.WS_EX_TRANSPARENT;
            Kernel32Wrapper.SetWindowLong(handle, Kernel32Wrapper.GWL_EXSTYLE, new System.IntPtr(exStyle));
        }

        [SuppressMessage("Style", "IDE0160:Convert to block scoped namespace", Justification = "<Pending>")]
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.State))
            {
                bool shouldShowFirstTime = false;
                // Detects the Invisible-to-visible transition: the splash plays, and refreshState
                // is told this is a first show. For example, Invisible to CameraAndMessage gives
                // shouldShowFirstTime true, while CameraAndMessage to DotAndMessage gives false,
                // so the symbol's hide animates normally.
                if (!m_IsStateVisible && isStateVisible)
                {
                    shouldShowFirstTime = true;
                    splash();
                }

                // Updated only after the comparison above; assigning it earlier would make the
                // transition undetectable.
                m_IsStateVisible = isStateVisible;

                refreshState(isFirstShow: shouldShowFirstTime);
            }
            else if (e.PropertyName == nameof(ViewModel.LayoutHorizontalAlignment))
            {
                // Horizontal alignment affects both the column layout and the horizontal transform
                // origin, while vertical alignment affects only the origin.
                refreshHorizontalAlignment();
                refreshLayoutRootTransformOrigin();
            }
            else if (e.PropertyName == nameof(ViewModel.LayoutVerticalAlignment))
            {
                refreshLayoutRootTransformOrigin();
            }
            else if (e.PropertyName == nameof(ViewModel.ShouldShowPreloader))
            {
                // No cached value is compared here, so every notification starts either the Enter
                // or the Finish storyboard.
                setPreloaderMode(ViewModel.ShouldShowPreloader);
            }
        }

        private bool isStateVisible => ViewModel.State != IxneVia.Client.Core.ViewModels.eRecordingIndicationState.Invisible;

        private void refreshLayoutRootTransformOrigin()
        {
            // Any horizontal value other than Left maps to 1, and any vertical value other than
            // Top maps to 1. For example, Right with Bottom gives (1,1), which anchors
            // LayoutRoot's render transform at its bottom-right corner.
            double transformOriginX = ViewModel.LayoutHorizontalAlignment == HorizontalAlignment.Left ? 0 : 1;
            double transformOriginY = ViewModel.LayoutVerticalAlignment == VerticalAlignment.Top ? 0 : 1;

            LayoutRoot.RenderTransformOrigin = new Point(transformOriginX, transformOriginY);
        }

        private void splash()
        {
            beginStoryboardFromResources("Splash");
        }

        private void refreshHorizontalAlignment()
        {
            // Mirrors the two-column grid. For Left, the symbols sit in the star-sized column 0
            // and the texts in the auto-sized column 1, with a 4-unit right margin. Right swaps
            // the columns and sizes and moves the margin to the left. Center and Stretch only log
            // a warning and leave the previous layout in place.
            switch (ViewModel.LayoutHorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                {
                    MainGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    MainGrid.ColumnDefinitions[1].Width = GridLength.Auto;

                    Grid.SetColumn(RecordingSymbol, 0);
                    Grid.SetColumn(ScreenshotSymbol, 0);

                    Grid.SetColumn(TimerTextBlockWrapper, 1);
                    Grid.SetColumn(MessageTextBlockWrapper, 1);

                    TimerTextBlock.Margin = new Thickness(0, 0, 4, 0);
                    MessageTextBlock.Margin = new Thickness(0, 0, 4, 0);

                    break;
                }

                case HorizontalAlignment.Right:
                {
                    MainGrid.ColumnDefinitions[0].Width = GridLength.Auto;
                    MainGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);

                    Grid.SetColumn(RecordingSymbol, 1);
                    Grid.SetColumn(ScreenshotSymbol, 1);

                    Grid.SetColumn(TimerTextBlockWrapper, 0);
                    Grid.SetColumn(MessageTextBlockWrapper, 0);

                    TimerTextBlock.Margin = new Thickness(4, 0, 0, 0);
                    MessageTextBlock.Margin = new Thickness(4, 0, 0, 0);

                    break;
                }

                default:
                {
                    s_Logger.LogWarning("Invalid LayoutHorizontalAlignment");
                    break;
                }
            }
        }

        private void refreshState(bool isFirstShow = false)
        {
            bool shouldShowRoot = false;
            bool shouldShowTimer = false;
            bool shouldShowMessage = false;
            bool shouldShowCamera = false;

            // CameraAndMessage shows root, message and camera; DotAndMessage shows root and
            // message; DotAndTimer shows root and timer; Dot shows only the root; Invisible shows
            // nothing. An unlisted enum value throws InvalidEnumArgumentException out of the
            // constructor or the PropertyChanged handler.
            switch (ViewModel.State)
            {
                case IxneVia.Client.Core.ViewModels.eRecordingIndicationState.CameraAndMessage:
                {
                    shouldShowRoot = true;
                    shouldShowMessage = true;
                    shouldShowCamera = true;
                    break;
                }

                case IxneVia.Client.Core.ViewModels.eRecordingIndicationState.DotAndMessage:
                {
                    shouldShowRoot = true;
                    shouldShowMessage = true;
                    break;
                }

                case IxneVia.Client.Core.ViewModels.eRecordingIndicationState.DotAndTimer:
                {
                    shouldShowRoot = true;
                    shouldShowTimer = true;
                    break;
                }

                case IxneVia.Client.Core.ViewModels.eRecordingIndicationState.Dot:
                {
                    shouldShowRoot = true;
                    break;
                }

                case IxneVia.Client.Core.ViewModels.eRecordingIndicationState.Invisible:
                {
                    break;
                }

                default: throw new InvalidEnumArgumentException();
            }

            // All four setters run every time, so parts the new State drops get their Hide
            // storyboard. Only the camera setter receives isFirstShow.
            setShouldShowRoot(shouldShowRoot);
            setShouldShowTimer(shouldShowTimer);
            setShouldShowMessage(shouldShowMessage);
            setShouldShowCamera(shouldShowCamera, i_IsFirstShow: isFirstShow);
        }

        /// <summary>
        /// Starts ShowRoot or HideRoot only on a real change. The timer and message setters below
        /// follow the same pattern with their own storyboard keys.
        /// </summary>
        private void setShouldShowRoot(bool i_Value)
        {
            if (m_ShouldShowRoot != i_Value)
            {
                m_ShouldShowRoot = i_Value;

                if (m_ShouldShowRoot)
                {
                    beginStoryboardFromResources("ShowRoot");
                }
                else
                {
                    beginStoryboardFromResources("HideRoot");
                }
            }
        }

        private void setShouldShowTimer(bool i_Value)
        {
            if (m_ShouldShowTimer != i_Value)
            {
                m_ShouldShowTimer = i_Value;

                if (m_ShouldShowTimer)
                {
                    beginStoryboardFromResources("ShowTimer");
                }
                else
                {
                    beginStoryboardFromResources("HideTimer");
                }
            }
        }

        private void setShouldShowMessage(bool i_Value)
        {
            if (m_ShouldShowMessage != i_Value)
            {
                m_ShouldShowMessage = i_Value;

                if (m_ShouldShowMessage)
                {
                    beginStoryboardFromResources("ShowMessage");
                }
                else
                {
                    beginStoryboardFromResources("HideMessage");
                }
            }
        }

        private void setShouldShowCamera(bool i_Value, bool i_IsFirstShow = false)
        {
            // Unchanged values return early, so isFirstShow has no effect when the camera flag
            // already matches.
            if (m_ShouldShowCamera != i_Value)
            {
                m_ShouldShowCamera = i_Value;

                Storyboard storyboard;

                if (m_ShouldShowCamera)
                {
                    storyboard = beginStoryboardFromResources("ShowScreenshotSymbol");
                }
                else
                {
                    storyboard = beginStoryboardFromResources("HideScreenshotSymbol");
                }

                // On a first show the storyboard still begins, but SkipToFill jumps it straight to
                // its final values, so the screenshot symbol appears without its transition.
                if (i_IsFirstShow)
                {
                    storyboard.SkipToFill();
                }
            }
        }

        private void setPreloaderMode(bool i_Value)
        {
            if (i_Value)
            {
                beginStoryboardFromResources("EnterPreloaderMode");
            }
            else
            {
                beginStoryboardFromResources("FinishPreloaderMode");
            }
        }

        private Storyboard beginStoryboardFromResources(string i_StoryboardKey)
        {
            // A missing key makes the indexer return null, and Begin then throws; a resource of
            // another type fails the cast. The storyboard is returned so callers can act on the
            // running animation, as setShouldShowCamera does with SkipToFill.
            Storyboard storyboard = (Storyboard)Resources[i_StoryboardKey];
            storyboard.Begin();
            return storyboard;
        }

        [SuppressMessage("Style", "IDE0160:Convert to block scoped namespace", Justification = "<Pending>")]
        private void WindowMediaRecorderIndication_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded, once the window and its handle exist.
            CommonWindowsManager.RemoveWindowFromTaskBarAndAltTab(this);

            // The hook is attached before the first sync, so a ShouldRecordWindow change between
            // the two calls is still picked up.
            srtValueChangedHookToViewModelForWindowStreamingMode();
            updateStreamingModeByViewModel();
        }

        private void removeValueChangedHookFromViewModelForWindowStreamingMode()
        {
            // FromProperty can return null, in which case the null-conditional skips the call.
            // Removal needs the same target and handler that were passed to AddValueChanged.
            DependencyPropertyDescriptor shouldRecordWindowDescriptor = DependencyPropertyDescriptor
                .FromProperty(WindowMediaRecorderIndicationViewModel.ShouldRecordWindowProperty,
                              typeof(WindowMediaRecorderIndicationViewModel));

            shouldRecordWindowDescriptor?.RemoveValueChanged(ViewModel,
                                                             ViewModel_ShouldRecordWindowChangedCallback);
        }

        private void srtValueChangedHookToViewModelForWindowStreamingMode()
        {
            DependencyPropertyDescriptor shouldRecordWindowDescriptor = DependencyPropertyDescriptor
                .FromProperty(WindowMediaRecorderIndicationViewModel.ShouldRecordWindowProperty,
                              typeof(WindowMediaRecorderIndicationViewModel));

            // The property descriptor keeps a reference to the handler and therefore to this
            // window until RemoveValueChanged is called in CleanUp.
            shouldRecordWindowDescriptor?.AddValueChanged(ViewModel, ViewModel_ShouldRecordWindowChangedCallback);
        }

        private void ViewModel_ShouldRecordWindowChangedCallback(object sender, EventArgs e)
        {
            updateStreamingModeByViewModel();
        }

        private void updateStreamingModeByViewModel()
        {
            eStreamingMode streamingMode;

            // ShouldRecordWindow true maps to eSM_Visible and false maps to eSM_Exclude, applied
            // to this window through CommonWindowsManager.
            if (ViewModel.ShouldRecordWindow)
            {
                streamingMode = eStreamingMode.eSM_Visible;
            }
            else
            {
                streamingMode = eStreamingMode.eSM_Exclude;
            }

            IxneVia.Client.Core.Managers.CommonWindowsManager.SetWindowStreamingMode(this, streamingMode);
        }

        protected override void CleanUp()
        {
            // Detaches both subscriptions made in the constructor and Loaded before the base
            // cleanup runs.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            removeValueChangedHookFromViewModelForWindowStreamingMode();

            base.CleanUp();
        }

        [SuppressMessage("Style", "IDE0160:Convert to block scoped namespace", Justification = "<Pending>")]
        protected override TaskbarWindowOptions GetWindowTaskbarOptions()
        {
            // The same key is the taskbar entry UID and the lookup key for the extension whose
            // TaskbarIcon supplies IconPath. IconPath is null when GetExtension returns null.
            const string videoCaptureExtensionUID = "lnhebboianabbebhnpoodokcdcnmikacoeijpjfe";

            return new TaskbarWindowOptions()
                   {
                       UID      = videoCaptureExtensionUID,
                       Name     = @"Ixnevia Video Capture",
                       IconPath = LoginSession.Instance.ExtensionDataManager.GetExtension(videoCaptureExtensionUID)
                                              ?.TaskbarIcon
                   };
        }
    }
}
