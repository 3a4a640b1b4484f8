/*
 * Shows a menu inside the ordinary visual tree instead of a separate Popup window: it starts
 * collapsed and transparent, and toggling IsOpen opens or closes it through the SemiPopup helpers.
 * On opening, the change callback starts the open animation, focuses the menu and positions it
 * against PlacementTarget. On closing, it drops the menu's stored focused element and runs the
 * close animation, which also receives the Closed handlers. Items are wrapped in MenuItemNestable
 * containers, and Tab cycles within the menu instead of leaving it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace IxneVia.Client.Core.Controls
{
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(MenuItemNestable))]
    public class ContextMenuWithoutPopup : MenuBase, ISemiPopup, IPopupOrSemiPopup
    {
        private static readonly Type s_ThisType;


        public static readonly DependencyProperty IsOpenProperty;
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// IsOpen is registered with a default of false, so this runs only on a real change;
        /// setting false on a menu that was never opened does not run the close path.
        /// </summary>
        private static void IsOpenChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var isOpen = (bool)e.NewValue;
            var contextMenu = (ContextMenuWithoutPopup)d;
            if (isOpen)
            {
                // Animation starts first, then focus, then positioning; UpdatePosition reads
                // PlacementTarget at this moment, so the target should be set before IsOpen
                // becomes true.
                contextMenu.openWithAnimation();
                contextMenu.Focus();
                contextMenu.UpdatePosition();
            }
            else
            {
                // Clears any FocusedElement value stored on the menu itself before the close
                // animation runs.
                contextMenu.ClearValue(FocusManager.FocusedElementProperty);
                contextMenu.closeWithAnimation();
            }
        }

        /// <summary>
        /// Never raised in this class; its current delegate value is handed to
        /// SemiPopup.CloseWithAnimation when closing. Delegates are immutable, so handlers added
        /// after that call are not included.
        /// </summary>
        public event EventHandler Closed;

        public static readonly DependencyProperty PlacementTargetProperty;
        public FrameworkElement PlacementTarget
        {
            get { return (FrameworkElement)GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so this and the other offsets default to 0.0.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty;
        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        public static readonly DependencyProperty VerticalOffsetProperty;
        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        public static readonly DependencyProperty SecondaryHorizontalOffsetProperty;
        public double SecondaryHorizontalOffset
        {
            get { return (double)GetValue(SecondaryHorizontalOffsetProperty); }
            set { SetValue(SecondaryHorizontalOffsetProperty, value); }
        }

        static ContextMenuWithoutPopup()
        {
            s_ThisType = typeof(ContextMenuWithoutPopup);
            IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), s_ThisType,
                new PropertyMetadata(IsOpenChangedCallback));
            PlacementTargetProperty = DependencyProperty.Register("PlacementTarget", typeof(FrameworkElement), s_ThisType);
            HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), s_ThisType);
            VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), s_ThisType);
            SecondaryHorizontalOffsetProperty = DependencyProperty.Register("SecondaryHorizontalOffset", typeof(double), s_ThisType);

            // Cycle mode makes Tab wrap from the last item back to the first.
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(
                typeof(ContextMenuWithoutPopup),
                new FrameworkPropertyMetadata(KeyboardNavigationMode.Cycle));
        }

        public ContextMenuWithoutPopup()
        {
            // Hidden until IsOpen turns true; the open animation is left to bring both visibility
            // and opacity up.
            this.Visibility = Visibility.Collapsed;
            this.Opacity = 0;
        }

        private void openWithAnimation()
        {
            SemiPopup.OpenWithAnimation(this);
        }

        private void closeWithAnimation()
        {
            SemiPopup.CloseWithAnimation(this, Closed);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new IxneVia.Client.Core.Controls.MenuItemNestable();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already MenuItemNestable are used directly, and any other item gets a
            // new MenuItemNestable from GetContainerForItemOverride.
            return item is MenuItemNestable || base.IsItemItsOwnContainerOverride(item);
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            // The SemiPopup handler runs before the base MenuBase handling.
            SemiPopup.OnLostMouseCapture<ContextMenuWithoutPopup>(e, this);
            base.OnLostMouseCapture(e);
        }

        private void UpdatePosition()
        {
            SemiPopup.UpdatePosition(this, PlacementTarget);
        }

        #region ISemiPopup Members
        FrameworkElement ISemiPopup.PlacementTargetAsFrameworkElement
        {
            get => PlacementTarget;
            set => PlacementTarget = value;
        }

        UIElement IPopupOrSemiPopup.PlacementTarget => PlacementTarget;

        /// <summary>
        /// A plain auto-property rather than a dependency property, so it cannot be bound, styled
        /// or animated.
        /// </summary>
        public SemiPopup.PlacementMode Placement { get; set; }

        #endregion
    }
}
