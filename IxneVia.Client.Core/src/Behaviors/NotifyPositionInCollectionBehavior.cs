/*
 * Behavior for an item container that sets attached flags on that container describing where it
 * sits in its ItemsControl. On attach it finds the owning ItemsControl from the container and
 * subscribes to CollectionChanged on the default view of its Items, which updates IsFirst and
 * IsLast. When the owner is a Selector, it also subscribes to SelectionChanged, which updates
 * whether the container is directly before or directly after the selected index. The flags change
 * only when these events fire; nothing is computed at attach time, and nothing happens in design
 * mode.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interactivity;

namespace IxneVia.Client.Core.Behaviors
{
    public class NotifyPositionInCollectionBehavior : Behavior<UIElement>
    {
        private readonly static Type s_ThisType = typeof(NotifyPositionInCollectionBehavior);

        /// <summary>
        /// Registered without change callbacks; the behavior writes them on its AssociatedObject
        /// for styles and triggers to read.
        /// </summary>
        public static readonly DependencyProperty IsFirstProperty = DependencyProperty.RegisterAttached("IsFirst", typeof(Boolean), s_ThisType);
        public static readonly DependencyProperty IsLastProperty = DependencyProperty.RegisterAttached("IsLast", typeof(Boolean), s_ThisType);
        public static readonly DependencyProperty IsLeftOrAboveSelectedItemProperty = DependencyProperty.RegisterAttached("IsLeftOrAboveSelectedItem", typeof(Boolean), s_ThisType);
        public static readonly DependencyProperty IsRightOrBelowSelectedItemProperty = DependencyProperty.RegisterAttached("IsRightOrBelowSelectedItem", typeof(Boolean), s_ThisType);

        /// <summary>
        /// Stays null when AssociatedObject is not an item container, and then neither event is
        /// hooked.
        /// </summary>
        private ItemsControl m_ItemsControl = null;
        /// <summary>
        /// Set only when the owning ItemsControl is a Selector, such as a TabControl or a ListBox.
        /// </summary>
        private Selector m_ItemsSelector = null;

        protected override void OnAttached()
        {
            base.OnAttached();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Must run first, because both hook methods depend on the fields it fills.
                initializeItemsControlViaCurrentContainer();
                hookToItemsCountChangedEvent();
                hookToSelectionChangedEvent();
            }
        }

        private void initializeItemsControlViaCurrentContainer()
        {
            // initializing the itemsControl and itemsSource via current container, because the outer itemsControl is not
            // valid at this time -- OnAttached is called before the inner container is added to the visual tree.
            m_ItemsControl = ItemsControl.ItemsControlFromItemContainer(AssociatedObject);
            if (m_ItemsControl != null)
            {
                m_ItemsSelector = m_ItemsControl as Selector;
            }
        }

        private void hookToSelectionChangedEvent()
        {
            if (m_ItemsSelector != null)
            {
                m_ItemsSelector.SelectionChanged += m_ItemsSelector_SelectionChanged;
            }
        }

        private void hookToItemsCountChangedEvent()
        {
            if (m_ItemsControl != null)
            {
                // Subscribes to the default collection view of Items rather than to Items itself.
                ICollectionView itemsSourceAsCollectionView = CollectionViewSource.GetDefaultView(
                    m_ItemsControl.Items);
                itemsSourceAsCollectionView.CollectionChanged += m_ItemsControl_CollectionChanged;
            }
        }


        public static Boolean GetIsFirst(DependencyObject obj)
        {
            return (Boolean)obj.GetValue(IsFirstProperty);
        }

        public static void SetIsFirst(DependencyObject obj, Boolean value)
        {
            obj.SetValue(IsFirstProperty, value);
        }

        private static void isFirst_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static Boolean GetIsLast(DependencyObject obj)
        {
            return (Boolean)obj.GetValue(IsLastProperty);
        }

        public static void SetIsLast(DependencyObject obj, Boolean value)
        {
            obj.SetValue(IsLastProperty, value);
        }

        private static void isLast_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static Boolean GetIsLeftOrAboveSelectedItem(DependencyObject obj)
        {
            return (Boolean)obj.GetValue(IsLeftOrAboveSelectedItemProperty);
        }

        public static void SetIsLeftOrAboveSelectedItem(DependencyObject obj, Boolean value)
        {
            obj.SetValue(IsLeftOrAboveSelectedItemProperty, value);
        }

        private static void isLeftOrAboveSelectedItem_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static Boolean GetIsRightOrBelowSelectedItem(DependencyObject obj)
        {
            return (Boolean)obj.GetValue(IsRightOrBelowSelectedItemProperty);
        }

        public static void SetIsRightOrBelowSelectedItem(DependencyObject obj, Boolean value)
        {
            obj.SetValue(IsRightOrBelowSelectedItemProperty, value);
        }

        private static void isRightOrBelowSelectedItem_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void m_ItemsControl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            updateIsFirstOrLastProperties();
        }

        private void updateIsFirstOrLastProperties()
        {
            // An empty collection leaves both flags at their previous values.
            if (m_ItemsControl.Items.Count >= 1)
            {
                // The as casts succeed only when the items are themselves UIElements, for example
                // TabItems added directly; data items give null and leave the flags unchanged.
                UIElement firstItem = m_ItemsControl.Items[0] as UIElement;
                UIElement lastItem = m_ItemsControl.Items[m_ItemsControl.Items.Count - 1] as UIElement;

                if (firstItem != null)
                {
                    // DependencyObject equality is reference equality, so this is true only for
                    // the same instance.
                    Boolean isFirst = firstItem.Equals(AssociatedObject);
                    SetIsFirst(AssociatedObject, isFirst);
                }

                if (lastItem != null)
                {
                    Boolean isLast = lastItem.Equals(AssociatedObject);
                    SetIsLast(AssociatedObject, isLast);
                }
            }
        }

        private void m_ItemsSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateIsLeftOrRightToSelectedTabProperties();
        }

        private void updateIsLeftOrRightToSelectedTabProperties()
        {
            // IndexOf finds the element when it is an item itself; otherwise the container
            // generator maps the container to its index; both give -1 when nothing matches.
            int currentItemIndex = m_ItemsControl.Items.IndexOf(AssociatedObject);
            if (currentItemIndex < 0)
            {
                currentItemIndex = m_ItemsControl.ItemContainerGenerator.IndexFromContainer(AssociatedObject);
            }
            // Example: with SelectedIndex 2, the item at index 1 is flagged as left or above and
            // the item at index 3 as right or below; every other item gets false for both.
            int selectedItemIndex = m_ItemsSelector.SelectedIndex;

            bool isDirectLeftOrAboveOfSelectedItem = (currentItemIndex == selectedItemIndex - 1);
            bool isDirectRightOrBelowOfSelectedItem = (currentItemIndex == selectedItemIndex + 1);

            SetIsLeftOrAboveSelectedItem(AssociatedObject, isDirectLeftOrAboveOfSelectedItem);
            SetIsRightOrBelowSelectedItem(AssociatedObject, isDirectRightOrBelowOfSelectedItem);
        }

        /// <summary>
        /// Returns the part after the last dot of the full type name, for example TabItem from
        /// System.Windows.Controls.TabItem.
        /// </summary>
        public static String GetAssociatedObjectShortType(DependencyObject d)
        {
            return d.GetType().ToString().Split('.').LastOrDefault();
        }
    }
}
