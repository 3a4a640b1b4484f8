/*
 * Turns a Button into a drop-down trigger: a click opens the context menu of ContextMenuContainer,
 * or of the button itself, below it. The element's ordinary right-click menu is switched off
 * through ContextMenuService. Open state lives in IsContextMenuOpen, which binds two-way by
 * default. Setting it opens or closes the menu through its changed callback, and the menu's Closed
 * event writes false back so a bound source follows. Disabling or unloading the button closes an
 * open menu. Target, placement and offsets are reapplied on every open.
 */
using System.Windows.Interactivity;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Button = System.Windows.Controls.Button;

namespace IxneVia.Client.Core.Behaviors
{
    public class DropDownButtonBehavior : Behavior<Button>
    {
        #region Dependency properties

        /// <summary>
        /// A PropertyChanged trigger pushes each change to a bound source at once, including the
        /// false written when the menu closes.
        /// </summary>
        public static readonly DependencyProperty IsContextMenuOpenProperty =
            DependencyProperty.Register(nameof(IsContextMenuOpen), typeof(bool), typeof(DropDownButtonBehavior),
                new FrameworkPropertyMetadata(IsContextMenuOpenChangedCallback)
                {
                    BindsTwoWayByDefault = true,
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

        public bool IsContextMenuOpen
        {
            get { return (bool)GetValue(IsContextMenuOpenProperty); }
            set { SetValue(IsContextMenuOpenProperty, value); }
        }

        /// <summary>
        /// Runs only on an actual value change, so writing true while it is already true does not
        /// reopen the menu.
        /// </summary>
        private static void IsContextMenuOpenChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                ((DropDownButtonBehavior)d).openContextMenu();
            else
                ((DropDownButtonBehavior)d).closeContextMenu();
        }

        /// <summary>
        /// Defaults to true; when false, clicks are ignored, but the menu can still be opened by
        /// setting IsContextMenuOpen.
        /// </summary>
        public static readonly DependencyProperty IsClickEnabledProperty =
            DependencyProperty.Register(nameof(IsClickEnabled), typeof(bool), typeof(DropDownButtonBehavior), new PropertyMetadata(true));

        public bool IsClickEnabled
        {
            get { return (bool)GetValue(IsClickEnabledProperty); }
            set { SetValue(IsClickEnabledProperty, value); }
        }

        /// <summary>
        /// When true, the menu's right edge lines up with the button's right edge through a custom
        /// callback, instead of using Bottom placement.
        /// </summary>
        public static readonly DependencyProperty IsAlignedToRightProperty =
            DependencyProperty.Register(nameof(IsAlignedToRight), typeof(bool), typeof(DropDownButtonBehavior), new PropertyMetadata(false));

        public bool IsAlignedToRight
        {
            get { return (bool)GetValue(IsAlignedToRightProperty); }
            set { SetValue(IsAlignedToRightProperty, value); }
        }

        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register(nameof(HorizontalOffset), typeof(double), typeof(DropDownButtonBehavior), new PropertyMetadata(0.0));

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register(nameof(VerticalOffset), typeof(double), typeof(DropDownButtonBehavior), new PropertyMetadata(0.0));

        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        public static readonly DependencyProperty ContextMenuContainerProperty =
            DependencyProperty.Register(nameof(ContextMenuContainer), typeof(FrameworkElement), typeof(DropDownButtonBehavior));

        public FrameworkElement ContextMenuContainer
        {
            get { return (FrameworkElement)GetValue(ContextMenuContainerProperty); }
            set { SetValue(ContextMenuContainerProperty, value); }
        }

        /// <summary>
        /// Falls back to the button itself when no container is set, so opening, closing and the
        /// ContextMenuService switch all act on the same element.
        /// </summary>
        FrameworkElement ActualContextMenuContainer => ContextMenuContainer ?? AssociatedObject;

        #endregion Dependency properties

        protected override void OnAttached()
        {
            base.OnAttached();

            // handledEventsToo is true, so the menu still opens when another handler has already
            // marked Click as handled.
            AssociatedObject.AddHandler(Button.ClickEvent, new RoutedEventHandler(AssociatedObject_Click), true);
            AssociatedObject.IsEnabledChanged += AssociatedObject_IsEnabledChanged;
            AssociatedObject.Unloaded += AssociatedObject_Unloaded;

            // Disabling the service stops the container from opening its menu on right-click,
            // leaving this behavior as the way to open it.
            ActualContextMenuContainer.SetValue(ContextMenuService.IsEnabledProperty, false);

        }

        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            closeContextMenuIfOpen();
        }

        private void AssociatedObject_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to disabled acts; enabling again leaves the menu closed.
            if (!AssociatedObject.IsEnabled)
                closeContextMenuIfOpen();
        }

        #region Popup voodoo

        void closeContextMenuIfOpen()
        {
            if (IsContextMenuOpen)
            {
                this.closeContextMenu();
            }
        }

        /// <summary>
        /// Does nothing when there is no container or the container has no context menu.
        /// </summary>
        void closeContextMenu()
        {
            var containerForContextMenu = ActualContextMenuContainer;

            if (containerForContextMenu != null)
            {
                if (containerForContextMenu.ContextMenu != null)
                {
                    containerForContextMenu.ContextMenu.IsOpen = false;
                }
            }
        }

        private void AssociatedObject_Click(object sender, RoutedEventArgs e)
        {
            if (IsClickEnabled)
            {
                this.openContextMenuIfClosed();
            }
        }

        void openContextMenuIfClosed()
        {
            if (!IsContextMenuOpen)
            {
                this.openContextMenu();
            }
        }

        /// <summary>
        /// Target, placement and offsets are set on each open, so changes to IsAlignedToRight or
        /// the offsets take effect the next time. When no menu exists, IsContextMenuOpen is left
        /// unchanged.
        /// </summary>
        void openContextMenu()
        {
            var containerForContextMenu = ActualContextMenuContainer;

            if (containerForContextMenu != null)
            {
                if (containerForContextMenu.ContextMenu != null)
                {
                    // Added on each open and removed again in ContextMenu_Closed, which also
                    // decrements m_AttachedCount.
                    containerForContextMenu.ContextMenu.AddHandler(ContextMenu.ClosedEvent, new RoutedEventHandler(ContextMenu_Closed), true);

                    Interlocked.Increment(ref m_AttachedCount);

                    // Bottom placement and the custom callback measure against PlacementTarget, so
                    // it must be the container.
                    containerForContextMenu.ContextMenu.PlacementTarget = containerForContextMenu;

                    if (this.IsAlignedToRight)
                    {
                        containerForContextMenu.ContextMenu.Placement = PlacementMode.Custom;
                        containerForContextMenu.ContextMenu.CustomPopupPlacementCallback = customPopupPlacementCallback_BottomRight;
                    }
                    else
                    {
                        containerForContextMenu.ContextMenu.Placement = PlacementMode.Bottom;
                    }

                    containerForContextMenu.ContextMenu.HorizontalOffset = HorizontalOffset;
                    containerForContextMenu.ContextMenu.VerticalOffset = VerticalOffset;

                    containerForContextMenu.ContextMenu.IsOpen = true;

                    IsContextMenuOpen = true;
                }
            }
        }

        /// <summary>
        /// Puts the menu's top-right corner at the target's bottom-right corner. Example: a 120 by
        /// 30 target and a menu 200 wide give (-80, 30), so the menu extends 80 units past the
        /// target's left edge. PopupPrimaryAxis.None gives WPF no preferred axis for shifting it
        /// back on screen.
        /// </summary>
        CustomPopupPlacement[] customPopupPlacementCallback_BottomRight(Size popupSize, Size targetSize, Point offset)
        {
            var popUpPlacement = new CustomPopupPlacement
                (
                     new Point(
                            targetSize.Width - popupSize.Width,
                            targetSize.Height
                     ),
                     PopupPrimaryAxis.None
                 );

            return new CustomPopupPlacement[] { popUpPlacement };
        }
        #endregion Popup voodoo
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.RemoveHandler(Button.ClickEvent, new RoutedEventHandler(AssociatedObject_Click));
            AssociatedObject.IsEnabledChanged -= AssociatedObject_IsEnabledChanged;
            AssociatedObject.Unloaded -= AssociatedObject_Unloaded;

            // Setting UnsetValue clears the local false written in OnAttached, so the container
            // gets back whatever value it would otherwise have.
            ActualContextMenuContainer.SetValue(ContextMenuService.IsEnabledProperty, DependencyProperty.UnsetValue);

        }

        /// <summary>
        /// Resetting the property first lets a two-way binding learn that the menu was dismissed,
        /// for example by a click elsewhere.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            IsContextMenuOpen = false;

            var contextMenu = sender as ContextMenu;
            if (contextMenu != null)
            {
                contextMenu.RemoveHandler(ContextMenu.ClosedEvent, new RoutedEventHandler(this.ContextMenu_Closed));

                Interlocked.Decrement(ref m_AttachedCount);
            }
        }

        /// <summary>
        /// Raised on each open and lowered on each Closed event, so it counts menus opened whose
        /// close has not yet arrived.
        /// </summary>
        long m_AttachedCount = 0;
    }
}
