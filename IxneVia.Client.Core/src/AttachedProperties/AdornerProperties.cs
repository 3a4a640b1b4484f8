/*
 * Attached properties that overlay a styled Control on an element through the WPF adorner layer.
 * Setting Style builds a non-focusable Control with that style, whose DataContext is the element,
 * and stores it on the element. Changing IsVisible wraps that control in one ControlAdorner,
 * created on first show and stored for reuse, and adds it to or removes it from the element's
 * adorner layer. The layer is cached in AdornerLayer; otherwise it is looked up as the last
 * AdornerLayer among the visual children of the enclosing Window. An element that is not loaded
 * yet has no window, so the update is retried from its Loaded event. Style should be set before
 * IsVisible turns true, because the adorner is built around whatever internal control exists at
 * that moment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Utils;

namespace IxneVia.Client.Core.AttachedProperties
{
    public class AdornerProperties
    {
        /// <summary>
        /// Used only to log exceptions thrown while searching for the adorner layer; created with
        /// the design-time flag from UIHelper.
        /// </summary>
        private static readonly ILogger s_Logger = LogHelper.GetLogger(UIHelper.IsInDesignTime);

        /// <summary>
        /// Only a non-null Style builds a new internal control; setting it back to null keeps the
        /// control that was built earlier.
        /// </summary>
        public static readonly DependencyProperty StyleProperty =
            DependencyProperty.RegisterAttached(
            "Style", typeof(Style), typeof(AdornerProperties),
            new PropertyMetadata(StyleChanged));

        /// <summary>
        /// Cache for the layer found by findTopLevelAdornerLayer; once it holds a layer, later
        /// updates use it without searching the tree.
        /// </summary>
        public static readonly DependencyProperty AdornerLayerProperty =
            DependencyProperty.RegisterAttached(
            "AdornerLayer", typeof(AdornerLayer), typeof(AdornerProperties));

        /// <summary>
        /// Each change of this flag adds or removes the adorner; setting the value it already has
        /// runs nothing.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached(
            "IsVisible", typeof(bool), typeof(AdornerProperties),
            new PropertyMetadata(IsVisibleChanged));

        /// <summary>
        /// The single adorner for the element, so a hide removes the same instance an earlier show
        /// added.
        /// </summary>
        public static readonly DependencyProperty ControlAdornerProperty =
            DependencyProperty.RegisterAttached("ControlAdorner",
            typeof(ControlAdorner), typeof(AdornerProperties));

        /// <summary>
        /// Built by initializeAdornerInternalControl and used as the adorner's Child when the
        /// adorner is first created.
        /// </summary>
        public static readonly DependencyProperty ControlAdornerInternalControlProperty =
            DependencyProperty.RegisterAttached("ControlAdornerInternalControl",
            typeof(Control), typeof(AdornerProperties));

        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not FrameworkElements, and null styles, are ignored.
            FrameworkElement sourceUIElement = d as FrameworkElement;
            Style newAdornerInternalControlStyle = e.NewValue as Style;

            if (sourceUIElement != null && newAdornerInternalControlStyle != null)
            {
                initializeAdornerInternalControl(sourceUIElement, newAdornerInternalControlStyle);
            }
        }

        private static void initializeAdornerInternalControl(
            FrameworkElement i_AdornedElement, Style i_AdornerInternalControlStyle)
        {
            Control adornerInternalControl = new Control()
            {
                Style = i_AdornerInternalControlStyle,
                Focusable = false
            };

            // With the adorned element as DataContext, bindings in the style's template read the
            // element's own properties.
            adornerInternalControl.DataContext = i_AdornedElement;

            SetControlAdornerInternalControl(i_AdornedElement, adornerInternalControl);
        }

        private static void IsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Hard casts: attaching IsVisible to a non-UIElement throws InvalidCastException.
            UpdateAdroner(
                (UIElement)d,
                (bool)e.NewValue,
                GetStyle((UIElement)d));
        }

        private static void UpdateAdroner(UIElement adorned, bool isVisible, Style style)
        {
            AdornerLayer adornerLayer = GetAdornerLayer(adorned);

            if (adornerLayer == null)
            {
                adornerLayer = findTopLevelAdornerLayer(adorned);

                // Before the element is loaded there is no parent window, so the update runs again
                // once the element is loaded and reads IsVisible again when it runs.
                if (adornerLayer == null)
                {
                    // The adorned element isn't loaded yet, so the adorner layer isn't available yet
                    // Try again when it loads
                    FrameworkElement adornedElement = adorned as FrameworkElement;
                    // An element that is already loaded but still has no window gets no retry.
                    // Removing the handler before adding it keeps a single subscription when
                    // several updates arrive before Loaded.
                    if (adornedElement != null && !adornedElement.IsLoaded)
                    {
                        adornedElement.Loaded -= onAdornedLoaded;
                        adornedElement.Loaded += onAdornedLoaded;
                    }
                    return;
                }
            }

            // Null if Style was never set, and then the adorner is created with no child.
            Control adornerControl = GetControlAdornerInternalControl(adorned);
            ControlAdorner adorner = GetControlAdorner(adorned);

            if (isVisible)
            {
                if (adorner == null)
                {
                    // Created only on the first visible update; a Style set later creates a new
                    // internal control, but this adorner keeps the child it was given here.
                    adorner = new ControlAdorner(adorned);
                    adorner.Child = adornerControl;
                    SetControlAdorner(adorned, adorner);
                }

                adornerLayer.Add(adorner);
            }
            else
            {
                if (adorner != null)
                {
                    // Hiding before the adorner has ever been shown does nothing.
                    adornerLayer.Remove(adorner);
                }
            }
        }

        private static void onAdornedLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement adornedElement = (FrameworkElement)sender;
            // Unsubscribing first makes each registration run only once.
            adornedElement.Loaded -= onAdornedLoaded;
            // Reads IsVisible and Style again at load time, so a value set before loading still
            // takes effect.
            UpdateAdroner(adornedElement);
        }

        private static void UpdateAdroner(UIElement adorned)
        {
            UpdateAdroner(adorned, GetIsVisible(adorned), GetStyle(adorned));
        }

        private static AdornerLayer findTopLevelAdornerLayer(UIElement adorned)
        {
            AdornerLayer foundAdornerLayer = null;

            try
            {
                Window rootWindow = TreeHelper.TryFindParent<Window>(adorned);
                System.Collections.Generic.List<AdornerLayer> layers = null;

                if (rootWindow != null)
                {
                    layers = TreeHelper.GetVisualChildCollection<AdornerLayer>(rootWindow);
                }
                
                // Picks the last layer in the collection; with no window or no layers the result
                // is null.
                foundAdornerLayer = (layers != null && layers.Count > 0) ? layers[layers.Count - 1] : null;

                // A null result is cached as well, which leaves the property empty, so the next
                // update searches again.
                SetAdornerLayer(adorned, foundAdornerLayer);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed; the method then returns whatever was
                // found before the throw, which is null if the failure came before the selection.
                s_Logger.HandleCatch(ex, "");
            }

            return foundAdornerLayer;
        }

        public static Style GetStyle(DependencyObject obj)
        {
            return (Style)obj.GetValue(StyleProperty);
        }

        public static void SetStyle(DependencyObject obj, Style value)
        {
            obj.SetValue(StyleProperty, value);
        }

        public static AdornerLayer GetAdornerLayer(DependencyObject obj)
        {
            return (AdornerLayer)obj.GetValue(AdornerLayerProperty);
        }

        public static void SetAdornerLayer(DependencyObject obj, AdornerLayer value)
        {
            obj.SetValue(AdornerLayerProperty, value);
        }

        /// <summary>
        /// The IsVisible accessors take UIElement, unlike the others, matching the UIElement cast
        /// in IsVisibleChanged.
        /// </summary>
        public static bool GetIsVisible(UIElement target)
        {
            return (bool)target.GetValue(IsVisibleProperty);
        }

        public static void SetIsVisible(UIElement target, bool value)
        {
            target.SetValue(IsVisibleProperty, value);
        }

        public static ControlAdorner GetControlAdorner(DependencyObject target)
        {
            return (ControlAdorner)target.GetValue(ControlAdornerProperty);
        }

        public static void SetControlAdorner(DependencyObject target, ControlAdorner value)
        {
            target.SetValue(ControlAdornerProperty, value);
        }

        public static Control GetControlAdornerInternalControl(DependencyObject obj)
        {
            return (Control)obj.GetValue(ControlAdornerInternalControlProperty);
        }

        public static void SetControlAdornerInternalControl(DependencyObject obj, Control value)
        {
            obj.SetValue(ControlAdornerInternalControlProperty, value);
        }
    }
}
