/*
 * Runs one drag of an ODK window at a time and reports the outcome through an optional callback.
 * In-game windows, or non-desktop-only windows while the overlay is in the foreground, drag
 * through the overlay service. In that case the offset is computed from a stored start position
 * when the overlay reports WidgetDragEnd for this window's handle. Other windows must be
 * WindowODKGeneric and drag natively, and DragCompleted supplies the offsets. Each completion path
 * unsubscribes and clears the pending callback; CancelDrag and Dispose end a pending drag early.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using ODKOverlay = IxneVia.Client.BL.OverlayAdapters.OverlayService;


namespace IxneVia.Client.Core.Windows
{
    public sealed class OdkOSRWindowDragHelper : IDisposable
    {
        private readonly IODKWindow _osrWindow;
        /// <summary>
        /// The callback for the drag in progress. Together with the window's dragging flags, it
        /// blocks a second drag from starting.
        /// </summary>
        private Action<DragWindowCompleteArgs> _onComplete;
        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Looked up on every access; null when there is no login session.
        /// </summary>
        private ODKOverlay OverlayService => BL.LoginSession.Instance?.OverlayService;
        private Point _startDraggingPoint = new Point(0, 0);

        internal OdkOSRWindowDragHelper(IODKWindow osrWindow)
        {
            _osrWindow = osrWindow;
        }

        /// <param name="onComplete"> The object is DragEndEventArgs or other depend on internal implementation.</param>
        public bool DragWindow(Action<DragWindowCompleteArgs> onComplete = null)
        {
            // The lock serializes DragWindow calls only; the completion handlers do not take it.
            lock (this)
            {
                // Returns true even though the drag is refused: the request counts as handled, and
                // the failure goes through the callback.
                if (_onComplete != null || _osrWindow.IsDragging || _osrWindow.IsInGameDragging)
                {
                    // User start drag already
                    onComplete?.Invoke(new DragWindowCompleteArgs { Success = false, Error = "already dragging" });
                    return true;
                }

                if (_osrWindow.Browser?.InGameOnly == true)
                    return HandleInGameDragging(onComplete);

                if (!_osrWindow.IsDesktopOnly && OverlayService?.Model.InForeground == true)
                    // Overlay is insatlled and if we are in the game - do in-game dragging 
                    return HandleInGameDragging(onComplete);

                // Returning false means not handled, and the callback is never invoked.
                if (!(_osrWindow is WindowODKGeneric))
                    return false;

                if (!(_osrWindow as WindowODKGeneric).StartDragWindow())
                    return false;
                
                // The callback is stored only after the native drag has started successfully.
                _onComplete = onComplete;
                _osrWindow.DragCompleted += WindowOnDragCompleted;
            }

            return true;
        }

        #region in-game dragging
        /// <summary>
        /// Returns true on every path; failures are reported only through the callback.
        /// </summary>
        private bool HandleInGameDragging(Action<DragWindowCompleteArgs> onComplete)
        {
            var hwnd = _osrWindow.Handle;
            if (hwnd == IntPtr.Zero)
            {
                onComplete?.Invoke(new DragWindowCompleteArgs { Success = false, Error = "invalid window" });
                return true;
            }

            _onComplete = onComplete;

            // Removing before adding keeps exactly one subscription across repeated drags.
            OverlayService.WidgetDragEnd -= OnOverlayWidgetDragEnd;
            OverlayService.WidgetDragEnd += OnOverlayWidgetDragEnd;

            /* Keep track of the staring point of the component */
            _startDraggingPoint = _osrWindow.WindowPosition;
            // The start position is captured before the drag starts, so the end handler can
            // compute the offset.
            var result = OverlayService.StartDragWindow(hwnd, eDragDirection.All);
             
            // if failed drag in game
            if (!result) 
            {
                _onComplete = null;
                
                onComplete?.Invoke(new DragWindowCompleteArgs { Success = false, Error = "not in game?" });
                OverlayService.WidgetDragEnd -= OnOverlayWidgetDragEnd;
                return true;
            }

            // Set only after the overlay accepted the drag; CancelDrag relies on this flag.
            _osrWindow.IsInGameDragging = true;

            // Releases mouse capture so the overlay can take over the pointer.
            _osrWindow.ReleaseLastMouseCaptureElement();

            return true;
        }

        private void OnOverlayWidgetDragEnd(object sender, WidgetDragEndEventArgs e)
        {
            /*NOTE: right now both in game and desktop will fire the same events
              we need to check if its the same window. */
            if (_osrWindow.Handle != e.Handle)
                /* ignore this event, is it for diffrent window */
                return;

            try
            {
                OverlayService.WidgetDragEnd -= OnOverlayWidgetDragEnd;
                _osrWindow.IsInGameDragging = false;
                if (_onComplete != null)
                {
                    /* Get ending position of the window */
                    var endDraggingPoint = _osrWindow.WindowPosition;
                    // A start of (100,200) and an end of (160,150) give 60 and -50; fractions are
                    // truncated by the int cast.
                    _onComplete?.Invoke(new DragWindowCompleteArgs
                    {
                        Success = true,
                        HorizontalChange = (int)(endDraggingPoint.X - _startDraggingPoint.X),
                        VerticalChange = (int)(endDraggingPoint.Y - _startDraggingPoint.Y)
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Error in End Drag in Game", ex);
                _onComplete?.Invoke(new DragWindowCompleteArgs { Success = false, Error = "Internal error" });
            }
            finally
            {
                // The callback is cleared on every exit, including after an error is reported.
                _onComplete = null;
            }
        }
        #endregion

        #region desktop windows drag
        private void WindowOnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs args)
        {
            // The offsets are truncated to int here, before OnDragCompleted truncates them again.
            OnDragCompleted((int)args.HorizontalChange, (int)args.VerticalChange);
        }

        /// <summary>
        /// Shared by native drag completion and CancelDrag. It unsubscribes, clears the in-game
        /// flag and reports success.
        /// </summary>
        internal void OnDragCompleted(double horizontal, double vertical)
        {
            _osrWindow.DragCompleted -= WindowOnDragCompleted;
            _osrWindow.IsInGameDragging = false;

            _onComplete?.Invoke(new DragWindowCompleteArgs
            {
                Success = true,
                HorizontalChange = (int)horizontal,
                VerticalChange = (int)vertical
            });

            _onComplete = null;
        }
        #endregion

        public void CancelDrag()
        {
            // We don't have API to cancel in game dragging?
            if (_osrWindow.IsInGameDragging)
                OnDragCompleted(0, 0);
        }

        public void Dispose()
        {
            // better to raise callback...
            _onComplete?.Invoke(new DragWindowCompleteArgs { Success = false, Error = "dispose" });
            _onComplete = null;
            if (OverlayService != null)
                OverlayService.WidgetDragEnd -= OnOverlayWidgetDragEnd;
            _osrWindow.DragCompleted -= WindowOnDragCompleted;
        }
    }
}
