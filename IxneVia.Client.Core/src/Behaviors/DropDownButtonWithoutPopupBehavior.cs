/*
 * Turns a button into a drop-down opener for a ContextMenuWithoutPopup. A click, or a true value
 * pushed into the two-way IsContextMenuOpen property, runs openContextMenu. That method anchors
 * the menu to the button, copies the offsets, opens it and subscribes to its Closed event. A false
 * value, the button unloading or the button becoming disabled closes it. ContextMenu_Closed writes
 * false back, so the bound source also sees closes made by the user.
 */
using System.Windows.Interactivity;
using IxneVia.Client.Core.Controls;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Button = System.Windows.Controls.Button;

namespace IxneVia.Client.Core.Behaviors
{
    /// <summary>
    /// Same drop-down behaviour for a ContextMenuWithoutPopup; the menu must be set before the
    /// button is clicked or the open state is bound.
    /// </summary>
    public class DropDownButtonWithoutPopupBehavior : Behavior<Button>
    {
        #region Dependency properties

        /// <summary>
        /// Two-way by default with PropertyChanged updates, so a view model can drive the menu and
        /// is told when it closes.
        /// </summary>
        public static readonly DependencyProperty IsContextMenuOpenProperty =
            DependencyProperty.Register(nameof(IsContextMenuOpen), typeof(bool), typeof(DropDownButtonWithoutPopupBehavior),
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
        /// WPF runs this only when the value actually changes, so writing true while it is already
        /// true does not reopen the menu; true opens, false closes.
        /// </summary>
        private static void IsContextMenuOpenChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                ((DropDownButtonWithoutPopupBehavior)d).openContextMenu();
            else
                ((DropDownButtonWithoutPopupBehavior)d).closeContextMenu();
        }

        /// <summary>
        /// Defaults to true; when false, clicks are ignored, but IsContextMenuOpen can still open
        /// the menu through a binding.
        /// </summary>
        public static readonly DependencyProperty IsClickEnabledProperty =
            DependencyProperty.Register(nameof(IsClickEnabled), typeof(bool), typeof(DropDownButtonWithoutPopupBehavior), new PropertyMetadata(true));

        public bool IsClickEnabled
        {
            get { return (bool)GetValue(IsClickEnabledProperty); }
            set { SetValue(IsClickEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsAlignedToRightProperty =
            DependencyProperty.Register(nameof(IsAlignedToRight), typeof(bool), typeof(DropDownButtonWithoutPopupBehavior), new PropertyMetadata(false));

        public bool IsAlignedToRight
        {
            get { return (bool)GetValue(IsAlignedToRightProperty); }
            set { SetValue(IsAlignedToRightProperty, value); }
        }

        /// <summary>
        /// This and VerticalOffset are read only inside openContextMenu, so a change while the menu
        /// is open takes effect on the next open.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register(nameof(HorizontalOffset), typeof(double), typeof(DropDownButtonWithoutPopupBehavior), new PropertyMetadata(0.0));

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register(nameof(VerticalOffset), typeof(double), typeof(DropDownButtonWithoutPopupBehavior), new PropertyMetadata(0.0));

        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        public static readonly DependencyProperty ContextMenuWithoutPopupProperty =
            DependencyProperty.Register(nameof(ContextMenuWithoutPopup), typeof(ContextMenuWithoutPopup), typeof(DropDownButtonWithoutPopupBehavior));

        public ContextMenuWithoutPopup ContextMenuWithoutPopup
        {
            get { return (ContextMenuWithoutPopup)GetValue(ContextMenuWithoutPopupProperty); }
            set { SetValue(ContextMenuWithoutPopupProperty, value); }
        }

        #endregion Dependency properties

        protected override void OnAttached()
        {
            base.OnAttached();

            // handledEventsToo is true so the click still reaches this behaviour after another
            // handler has marked it handled.
            AssociatedObject.AddHandler(Button.ClickEvent, new RoutedEventHandler(AssociatedObject_Click), true);
            AssociatedObject.IsEnabledChanged += AssociatedObject_IsEnabledChanged;
            AssociatedObject.Unloaded += AssociatedObject_Unloaded;
        }

        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            closeContextMenuIfOpen();
        }

        /// <summary>
        /// IsEnabledChanged fires on both transitions; only the change to disabled closes the menu.
        /// </summary>
        private void AssociatedObject_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!AssociatedObject.IsEnabled)
                closeContextMenuIfOpen();
        }

        #region Popup voodoo

        /// <summary>
        /// Guarded by the flag, so unloading or disabling the button while the menu is closed never
        /// touches ContextMenuWithoutPopup.
        /// </summary>
        void closeContextMenuIfOpen()
        {
            if (IsContextMenuOpen)
            {
                this.closeContextMenu();
            }
        }

        void closeContextMenu()
        {
            // Throws NullReferenceException if ContextMenuWithoutPopup has not been set.
            ContextMenuWithoutPopup.IsOpen = false;
        }

        /// <summary>
        /// A click only opens; clicking while the menu is already open leaves it open rather than
        /// toggling it.
        /// </summary>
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

        void openContextMenu()
        {
            // The Closed handler is added on each open; the removal only happens when the sender
            // is a ContextMenu.
            ContextMenuWithoutPopup.Closed += ContextMenu_Closed;

            Interlocked.Increment(ref m_AttachedCount);

            // The button itself is always the anchor here, and IsAlignedToRight is never read.
            ContextMenuWithoutPopup.PlacementTarget = AssociatedObject;
            ContextMenuWithoutPopup.HorizontalOffset = HorizontalOffset;
            ContextMenuWithoutPopup.VerticalOffset = VerticalOffset;

            // IsOpen is set before IsContextMenuOpen, so by the time the change callback
            // re-enters, the menu is already open.
            ContextMenuWithoutPopup.IsOpen = true;

            // Setting this re-enters the change callback and runs openContextMenu again, adding
            // the Closed handler a second time.
            IsContextMenuOpen = true;
        }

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
        /// <summary>
        /// Removal with a fresh delegate works because delegates to the same method on the same
        /// instance compare equal.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.RemoveHandler(Button.ClickEvent, new RoutedEventHandler(AssociatedObject_Click));
            AssociatedObject.IsEnabledChanged -= AssociatedObject_IsEnabledChanged;
            AssociatedObject.Unloaded -= AssociatedObject_Unloaded;

        }

        /// <summary>
        /// Clearing IsContextMenuOpen here lets the next click open the menu again.
        /// </summary>
        private void ContextMenu_Closed(object sender, EventArgs e)
        {
            // Setting false re-enters the change callback, which calls closeContextMenu on a menu
            // that is already closed.
            IsContextMenuOpen = false;

            var contextMenu = sender as ContextMenu;
            if (contextMenu != null)
            {
                contextMenu.Closed -= ContextMenu_Closed;

                Interlocked.Decrement(ref m_AttachedCount);
            }
        }

        /// <summary>
        /// Rises by one on each openContextMenu and falls by one on each Closed whose sender is a
        /// ContextMenu; one open with the re-entry above raises it by 2.
        /// </summary>
        long m_AttachedCount = 0;
    }
}
