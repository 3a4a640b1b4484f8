/*
 * Declares attached properties that styles and templates can read for extra visual settings:
 * thicknesses, corner radii, brushes, glow effects and flags. Most of them only store a value. One
 * group tracks how close a window's top edge is to the top of the screen. Setting
 * NotifyWhenDistanceFromTopIsLessThen on an element copies that threshold to its Window, adds the
 * element to a list kept on that window and hooks the window's LocationChanged event. Each move
 * then compares Window.Top with the threshold and sets DistanceFromTopIsLessThenTrigger on every
 * listed element. Unloaded and Loaded handlers take elements off the lists and put them back as
 * they leave and re-enter the visual tree.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Effects;
using IxneVia.Client.Core.Utils;
using System.Windows.Media;

namespace IxneVia.Client.Core.AttachedProperties
{
    public class ExtendedVisualProperties
    {
        /// <summary>
        /// Owner type passed to every RegisterAttached call in this class, so all these attached
        /// properties belong to this one type.
        /// </summary>
        private static readonly Type s_ThisType = typeof(ExtendedVisualProperties);

        #region OuterThickness Property

        /// <summary>
        /// Registered with no metadata, so an unset read returns a default Thickness (all sides
        /// zero) and nothing here reacts to changes. The same holds for every other plain property
        /// below unless its metadata says otherwise.
        /// </summary>
        public static readonly DependencyProperty OuterThicknessProperty =
            DependencyProperty.RegisterAttached("OuterThickness", typeof(Thickness), s_ThisType);

        public static Thickness GetOuterThickness(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(OuterThicknessProperty);
        }

        public static void SetOuterThickness(DependencyObject obj, Thickness value)
        {
            obj.SetValue(OuterThicknessProperty, value);
        }

        #endregion OuterThickness Property

        #region MiddleThickness Property

        public static readonly DependencyProperty MiddleThicknessProperty =
            DependencyProperty.RegisterAttached("MiddleThickness", typeof(Thickness), s_ThisType);

        public static Thickness GetMiddleThickness(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(MiddleThicknessProperty);
        }

        public static void SetMiddleThickness(DependencyObject obj, Thickness value)
        {
            obj.SetValue(MiddleThicknessProperty, value);
        }

        #endregion MiddleThickness Property

        #region InnerThickness Property

        public static readonly DependencyProperty InnerThicknessProperty =
            DependencyProperty.RegisterAttached("InnerThickness", typeof(Thickness), s_ThisType);

        public static Thickness GetInnerThickness(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(InnerThicknessProperty);
        }

        public static void SetInnerThickness(DependencyObject obj, Thickness value)
        {
            obj.SetValue(InnerThicknessProperty, value);
        }

        #endregion InnerThickness Property

        #region Blink Property

        public static readonly DependencyProperty BlinkProperty =
            DependencyProperty.RegisterAttached("Blink", typeof(bool), s_ThisType);

        public static bool GetBlink(DependencyObject obj)
        {
            return (bool)obj.GetValue(BlinkProperty);
        }

        public static void SetBlink(DependencyObject obj, bool value)
        {
            obj.SetValue(BlinkProperty, value);
        }

        #endregion Blink Property

        #region DistanceFromTopIsLessThenTrigger

        /// <summary>
        /// Output of the distance check: window_LocationChanged writes true or false here on each
        /// element in a window's NotifyDistanceObjects list, and templates can trigger on it. Its
        /// change callback has an empty body, so writing the value has no side effect inside this
        /// class.
        /// </summary>
        public static readonly DependencyProperty DistanceFromTopIsLessThenTriggerProperty =
            DependencyProperty.RegisterAttached("DistanceFromTopIsLessThenTrigger", typeof(bool), s_ThisType, new PropertyMetadata(distanceFromTopIsLessThenTriggerChanged));

        public static bool GetDistanceFromTopIsLessThenTrigger(DependencyObject obj)
        {
            return (bool)obj.GetValue(DistanceFromTopIsLessThenTriggerProperty);
        }

        public static void SetDistanceFromTopIsLessThenTrigger(DependencyObject obj, bool value)
        {
            obj.SetValue(DistanceFromTopIsLessThenTriggerProperty, value);
        }

        private static void distanceFromTopIsLessThenTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region NotifyDistanceObjects

        /// <summary>
        /// Per-window list of the elements to notify. It is stored on the Window, not on the
        /// elements, and addToWindowList creates it the first time an element registers. The
        /// handlers below change this one list instance in place, so GetNotifyDistanceObjects
        /// returns the live list.
        /// </summary>
        public static readonly DependencyProperty NotifyDistanceObjectsProperty =
            DependencyProperty.RegisterAttached("NotifyDistanceObjects", typeof(List<DependencyObject>), s_ThisType);

        public static List<DependencyObject> GetNotifyDistanceObjects(DependencyObject obj)
        {
            return (List<DependencyObject>)obj.GetValue(NotifyDistanceObjectsProperty);
        }

        public static void SetNotifyDistanceObjects(DependencyObject obj, List<DependencyObject> value)
        {
            obj.SetValue(NotifyDistanceObjectsProperty, value);
        }
        #endregion NotifyDistanceObjects

        #region NotifyWhenDistanceFromTopIsLessThen

        /// <summary>
        /// Input of the distance check, compared with Window.Top. Setting it on an element inside a
        /// window registers that element, and the window also stores the value.
        /// window_LocationChanged reads the threshold only from the window, so all elements of one
        /// window share whichever threshold was set last.
        /// </summary>
        public static readonly DependencyProperty NotifyWhenDistanceFromTopIsLessThenProperty =
            DependencyProperty.RegisterAttached("NotifyWhenDistanceFromTopIsLessThen", typeof(int), s_ThisType, new PropertyMetadata(notifyWhenDistanceFromTopIsLessThen_Changed));

        public static int GetNotifyWhenDistanceFromTopIsLessThen(DependencyObject obj)
        {
            return (int)obj.GetValue(NotifyWhenDistanceFromTopIsLessThenProperty);
        }

        public static void SetNotifyWhenDistanceFromTopIsLessThen(DependencyObject obj, int value)
        {
            obj.SetValue(NotifyWhenDistanceFromTopIsLessThenProperty, value);
        }

        #endregion NotifyWhenDistanceFromTopIsLessThen

        /// <summary>
        /// Runs on each change of the threshold. It is skipped at design time and for a d whose
        /// exact type is Window, which covers the callback raised when the value is copied onto a
        /// plain Window below. If TryFindParent finds no Window ancestor, nothing is registered and
        /// this path does not try again later.
        /// </summary>
        private static void notifyWhenDistanceFromTopIsLessThen_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!UIHelper.IsInDesignTime && d != null && d.GetType() != typeof(Window))
            {
                Window window = TreeHelper.TryFindParent<Window>(d);
                if (window != null)
                {
                    window.LocationChanged += window_LocationChanged;
                    // Copies the threshold to the window, where window_LocationChanged reads it.
                    // No check runs until the window next moves, so the trigger keeps its current
                    // value (false by default) until then.
                    window.SetValue(NotifyWhenDistanceFromTopIsLessThenProperty, e.NewValue);
                    addToWindowList(window, d);
                }
            }
        }

        /// <summary>
        /// Puts d on the window's list once and, for an element, takes it off again when it
        /// unloads.
        /// </summary>
        private static void addToWindowList(Window window, DependencyObject d)
        {
            // The list is read from the window and written back to it. When the window has none
            // yet, a new one is created, so the first registration for a window allocates it.
            List<DependencyObject> notifyDistanceObjects = (List<DependencyObject>)window.GetValue(NotifyDistanceObjectsProperty);
            if (notifyDistanceObjects == null)
            {
                notifyDistanceObjects = new List<DependencyObject>();
            }
            // The Contains check keeps each object on the list at most once, even when the same
            // element's threshold changes repeatedly.
            if (!notifyDistanceObjects.Contains(d))
            {
                notifyDistanceObjects.Add(d);
            }
            // Needed to attach a newly created list; for an existing list it stores the same
            // instance again.
            window.SetValue(NotifyDistanceObjectsProperty, notifyDistanceObjects);
            // Only a FrameworkElement raises Loaded and Unloaded, so any other DependencyObject
            // stays on the list, and nothing in this class removes it.
            FrameworkElement element = d as FrameworkElement;
            if (element != null)
            {
                // Removing the handler before adding it keeps exactly one Unloaded handler,
                // however often the element is registered.
                element.Unloaded -= element_Unloaded;
                element.Unloaded += element_Unloaded;
            }
        }

        /// <summary>
        /// Takes an unloaded element off every window's list and waits for it to load again.
        /// </summary>
        private static void element_Unloaded(object sender, RoutedEventArgs e)
        {
            // The cast relies on this handler being attached only through addToWindowList, which
            // attaches it only to a FrameworkElement.
            FrameworkElement element = (FrameworkElement)sender;
            // Swaps the Unloaded handler for a Loaded one; removing Loaded before adding it keeps
            // a single Loaded handler even if Unloaded fires more than once.
            element.Unloaded -= element_Unloaded;
            element.Loaded -= element_Loaded;
            element.Loaded += element_Loaded;
            // The element is removed from the list of every window in Application.Current.Windows,
            // since the handler does not know which window held it. Without a current Application
            // the lists are left unchanged.
            if (Application.Current != null)
            {
                foreach (Window w in Application.Current.Windows)
                {
                    List<DependencyObject> list = (List<DependencyObject>)w.GetValue(NotifyDistanceObjectsProperty);
                    if (list != null)
                    {
                        list.Remove(element);
                    }
                }
            }
        }

        /// <summary>
        /// Registers a reloaded element with its window again.
        /// </summary>
        private static void element_Loaded(object sender, RoutedEventArgs e)
        {
            // Mirrors element_Unloaded: the Loaded handler is removed here, and addToWindowList
            // hooks Unloaded again, so a registered FrameworkElement alternates between the two
            // handlers.
            FrameworkElement element = (FrameworkElement)sender;
            element.Loaded -= element_Loaded;
            // The window is looked up again, so an element that loads into a different window
            // registers there. That window keeps whatever threshold it already stores, because
            // this path copies none.
            Window window = TreeHelper.TryFindParent<Window>(element);
            if (window != null)
            {
                // Removing before adding keeps this path from adding a second LocationChanged
                // subscription.
                window.LocationChanged -= window_LocationChanged;
                window.LocationChanged += window_LocationChanged;
                addToWindowList(window, element);
            }
        }

        /// <summary>
        /// Example: with a stored threshold of 50, Top = 30 sets the trigger to true on each listed
        /// element, while Top = 50 or more sets it to false. An unset threshold reads as 0, so true
        /// then appears only when the window's top moves above zero. Every move rewrites the value
        /// on every listed element, in list order.
        /// </summary>
        private static void window_LocationChanged(object sender, EventArgs e)
        {
            Window window = sender as Window;
            if (window != null)
            {
                // The int threshold is read from the window, not from the elements, and compared
                // with the double Window.Top.
                int distance = (int)window.GetValue(NotifyWhenDistanceFromTopIsLessThenProperty);
                if (window.Top < distance)
                {
                    List<DependencyObject> items = (List<DependencyObject>)window.GetValue(NotifyDistanceObjectsProperty);
                    if (items != null)
                    {
                        foreach (DependencyObject item in items)
                        {
                            item.SetValue(DistanceFromTopIsLessThenTriggerProperty, true);
                        }
                    }
                }
                else
                {
                    List<DependencyObject> items = (List<DependencyObject>)window.GetValue(NotifyDistanceObjectsProperty);
                    if (items != null)
                    {
                        foreach (DependencyObject item in items)
                        {
                            item.SetValue(DistanceFromTopIsLessThenTriggerProperty, false);
                        }
                    }
                }
            }
        }

        #region DistanceFromTopIsLessThen

        /// <summary>
        /// Separate from DistanceFromTopIsLessThenTrigger: nothing in this class reads or writes
        /// this flag, so it is plain storage.
        /// </summary>
        public static readonly DependencyProperty DistanceFromTopIsLessThenProperty =
            DependencyProperty.RegisterAttached("DistanceFromTopIsLessThen", typeof(bool), s_ThisType);

        public static bool GetDistanceFromTopIsLessThen(DependencyObject obj)
        {
            return (bool)obj.GetValue(DistanceFromTopIsLessThenProperty);
        }

        public static void SetDistanceFromTopIsLessThen(DependencyObject obj, bool value)
        {
            obj.SetValue(DistanceFromTopIsLessThenProperty, value);
        }

        #endregion DistanceFromTopIsLessThen

        #region Auxiliary Brush Property

        public static readonly DependencyProperty AuxiliaryBrushProperty =
            DependencyProperty.RegisterAttached("AuxiliaryBrush", typeof(Brush), s_ThisType);

        public static Brush GetAuxiliaryBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(AuxiliaryBrushProperty);
        }

        public static void SetAuxiliaryBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(AuxiliaryBrushProperty, value);
        }

        #endregion Auxiliary Brush Property

        #region OuterCornerRadius Property

        public static readonly DependencyProperty OuterCornerRadiusProperty =
            DependencyProperty.RegisterAttached("OuterCornerRadius", typeof(CornerRadius), s_ThisType);

        public static CornerRadius GetOuterCornerRadius(DependencyObject obj)
        {
            return (CornerRadius)obj.GetValue(OuterCornerRadiusProperty);
        }

        public static void SetOuterCornerRadius(DependencyObject obj, CornerRadius value)
        {
            obj.SetValue(OuterCornerRadiusProperty, value);
        }

        #endregion OuterCornerRadius Property

        #region InnerCornerRadius Property

        public static readonly DependencyProperty InnerCornerRadiusProperty =
            DependencyProperty.RegisterAttached("InnerCornerRadius", typeof(CornerRadius), s_ThisType);

        public static CornerRadius GetInnerCornerRadius(DependencyObject obj)
        {
            return (CornerRadius)obj.GetValue(InnerCornerRadiusProperty);
        }

        public static void SetInnerCornerRadius(DependencyObject obj, CornerRadius value)
        {
            obj.SetValue(InnerCornerRadiusProperty, value);
        }

        #endregion InnerCornerRadius Property

        #region ShowDropShadow Property

        public static readonly DependencyProperty ShowDropShadowProperty =
            DependencyProperty.RegisterAttached("ShowDropShadow", typeof(bool), s_ThisType);

        public static bool GetShowDropShadow(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowDropShadowProperty);
        }

        public static void SetShowDropShadow(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowDropShadowProperty, value);
        }

        #endregion ShowDropShadow Property

        #region AuxiliaryMinHeight Property

        public static readonly DependencyProperty AuxiliaryMinHeightProperty =
            DependencyProperty.RegisterAttached("AuxiliaryMinHeight", typeof(double), s_ThisType);

        public static double GetAuxiliaryMinHeight(DependencyObject obj)
        {
            return (double)obj.GetValue(AuxiliaryMinHeightProperty);
        }

        public static void SetAuxiliaryMinHeight(DependencyObject obj, double value)
        {
            obj.SetValue(AuxiliaryMinHeightProperty, value);
        }
        #endregion AuxiliaryMinHeight Property

        #region IsVisuallyEnabled Property

        /// <summary>
        /// The only plain property here with an explicit default: an unset read returns true
        /// instead of false.
        /// </summary>
        public static readonly DependencyProperty IsVisuallyEnabledProperty =
            DependencyProperty.RegisterAttached("IsVisuallyEnabled", typeof(bool), s_ThisType, new PropertyMetadata(true));

        public static bool GetIsVisuallyEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsVisuallyEnabledProperty);
        }

        public static void SetIsVisuallyEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsVisuallyEnabledProperty, value);
        }

        #endregion IsVisuallyEnabled Property

        #region MouseOverBrush Property

        public static readonly DependencyProperty MouseOverBrushProperty =
            DependencyProperty.RegisterAttached("MouseOverBrush", typeof(Brush), s_ThisType);

        public static Brush GetMouseOverBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(MouseOverBrushProperty);
        }

        public static void SetMouseOverBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(MouseOverBrushProperty, value);
        }

        #endregion MouseOverBrush Property

        #region ShowHighlight Property

        public static readonly DependencyProperty ShowHighlightProperty =
            DependencyProperty.RegisterAttached("ShowHighlight", typeof(bool), s_ThisType);

        public static bool GetShowHighlight(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowHighlightProperty);
        }

        public static void SetShowHighlight(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowHighlightProperty, value);
        }

        #endregion ShowHighlight Property

        #region HighlightedNormalBackground Property

        public static readonly DependencyProperty HighlightedNormalBackgroundProperty =
            DependencyProperty.RegisterAttached("HighlightedNormalBackground", typeof(Brush), s_ThisType);

        public static Brush GetHighlightedNormalBackground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(HighlightedNormalBackgroundProperty);
        }

        public static void SetHighlightedNormalBackground(DependencyObject obj, Brush value)
        {
            obj.SetValue(HighlightedNormalBackgroundProperty, value);
        }

        #endregion HighlightedNormalBackground Property

        #region HighlightedMouseOverBackground Property

        public static readonly DependencyProperty HighlightedMouseOverBackgroundProperty =
            DependencyProperty.RegisterAttached("HighlightedMouseOverBackground", typeof(Brush), s_ThisType);

        public static Brush GetHighlightedMouseOverBackground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(HighlightedMouseOverBackgroundProperty);
        }

        public static void SetHighlightedMouseOverBackground(DependencyObject obj, Brush value)
        {
            obj.SetValue(HighlightedMouseOverBackgroundProperty, value);
        }

        #endregion HighlightedMouseOverBackground Property

        #region HighlightedPressedBackground Property

        public static readonly DependencyProperty HighlightedPressedBackgroundProperty =
            DependencyProperty.RegisterAttached("HighlightedPressedBackground", typeof(Brush), s_ThisType);

        public static Brush GetHighlightedPressedBackground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(HighlightedPressedBackgroundProperty);
        }

        public static void SetHighlightedPressedBackground(DependencyObject obj, Brush value)
        {
            obj.SetValue(HighlightedPressedBackgroundProperty, value);
        }

        #endregion HighlightedPressedBackground Property

        #region HighlightedForeground Property

        public static readonly DependencyProperty HighlightedForegroundProperty =
            DependencyProperty.RegisterAttached("HighlightedForeground", typeof(Brush), s_ThisType);

        public static Brush GetHighlightedForeground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(HighlightedForegroundProperty);
        }

        public static void SetHighlightedForeground(DependencyObject obj, Brush value)
        {
            obj.SetValue(HighlightedForegroundProperty, value);
        }

        #endregion HighlightedForeground Property

        #region HighlightedMouseOverForeground Property

        /// <summary>
        /// Registered under the name SetHighlightedMouseOverForeground, so XAML uses that full name
        /// and the accessors are GetSetHighlightedMouseOverForeground and
        /// SetSetHighlightedMouseOverForeground.
        /// </summary>
        public static readonly DependencyProperty SetHighlightedMouseOverForegroundProperty =
            DependencyProperty.RegisterAttached("SetHighlightedMouseOverForeground", typeof(Brush), s_ThisType);

        public static Brush GetSetHighlightedMouseOverForeground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(SetHighlightedMouseOverForegroundProperty);
        }

        public static void SetSetHighlightedMouseOverForeground(DependencyObject obj, Brush value)
        {
            obj.SetValue(SetHighlightedMouseOverForegroundProperty, value);
        }

        #endregion HighlightedMouseOverForeground Property

        #region HighlightedNormalGlow Property

        /// <summary>
        /// The three glow properties hold BitmapEffect instances for the normal, mouse-over and
        /// pressed highlight states. Like the brush properties above, they only store the value.
        /// </summary>
        public static readonly DependencyProperty HighlightedNormalGlowProperty =
            DependencyProperty.RegisterAttached("HighlightedNormalGlow", typeof(BitmapEffect), s_ThisType);

        public static BitmapEffect GetHighlightedNormalGlow(DependencyObject obj)
        {
            return (BitmapEffect)obj.GetValue(HighlightedNormalGlowProperty);
        }

        public static void SetHighlightedNormalGlow(DependencyObject obj, BitmapEffect value)
        {
            obj.SetValue(HighlightedNormalGlowProperty, value);
        }

        #endregion HighlightedNormalGlow Property

        #region HighlightedMouseOverGlow Property

        public static readonly DependencyProperty HighlightedMouseOverGlowProperty =
            DependencyProperty.RegisterAttached("HighlightedMouseOverGlow", typeof(BitmapEffect), s_ThisType);

        public static BitmapEffect GetHighlightedMouseOverGlow(DependencyObject obj)
        {
            return (BitmapEffect)obj.GetValue(HighlightedMouseOverGlowProperty);
        }

        public static void SetHighlightedMouseOverGlow(DependencyObject obj, BitmapEffect value)
        {
            obj.SetValue(HighlightedMouseOverGlowProperty, value);
        }

        #endregion HighlightedMouseOverGlow Property

        #region HighlightedPressedGlow Property

        public static readonly DependencyProperty HighlightedPressedGlowProperty =
            DependencyProperty.RegisterAttached("HighlightedPressedGlow", typeof(BitmapEffect), s_ThisType);

        public static BitmapEffect GetHighlightedPressedGlow(DependencyObject obj)
        {
            return (BitmapEffect)obj.GetValue(HighlightedPressedGlowProperty);
        }

        public static void SetHighlightedPressedGlow(DependencyObject obj, BitmapEffect value)
        {
            obj.SetValue(HighlightedPressedGlowProperty, value);
        }

        #endregion HighlightedPressedGlow Property

        #region IsWindowed Property

        /// <summary>
        /// Defaults to false; this class only stores it and never reads it.
        /// </summary>
        public static readonly DependencyProperty IsWindowedProperty =
            DependencyProperty.RegisterAttached("IsWindowed", typeof(bool), s_ThisType);

        public static bool GetIsWindowed(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsWindowedProperty);
        }

        public static void SetIsWindowed(DependencyObject obj, bool value)
        {
            obj.SetValue(IsWindowedProperty, value);
        }
        #endregion IsWindowed Property
    }
}
