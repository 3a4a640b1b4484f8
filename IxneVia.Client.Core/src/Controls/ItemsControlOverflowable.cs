using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// An items control that supports the creation of overflowing items.
    /// </summary>
    [TemplatePart( Name="PART_OverflowablePanel", Type=typeof( OverflowablePanel ) )]
    public class ItemsControlOverflowable: ItemsControl
    {   
        /// <summary>
        /// Set from the template part; OnApplyTemplate moves the change tracking over to the new
        /// panel.
        /// </summary>
        private OverflowablePanel m_ChildOverflowablePanel;

        #region Properties (Public)

        /// <summary>
        /// Holds the data of each overflowing container, passed through OverflowDataConverter when
        /// one is set, in the same order as the panel's OverflowingItems.
        /// </summary>
        public ObservableCollection<object> OverflowingItemSources
        {
            get{ return (ObservableCollection<object> )GetValue( OverflowingItemSourcesProperty ); }
            set{ SetValue( OverflowingItemSourcesProperty, value ); }
        }

        public Orientation Orientation
        {
            get{ return (Orientation)GetValue( OrientationProperty ); }
            set{ SetValue( OrientationProperty, value ); }
        }

        public static bool GetIsOverflowItem( DependencyObject obj )
        {
            return (bool)obj.GetValue( IsOverflowItemProperty );
        }
        public static void SetIsOverflowItem( DependencyObject obj, bool value )
        {
            obj.SetValue( IsOverflowItemProperty, value );
        }

        public bool HasOverflowItems
        {
            get{ return (bool)GetValue( HasOverflowItemsProperty ); }
            set{ SetValue( HasOverflowItemsProperty, value ); }
        }

        public bool IsOverflowOpen
        {
            get{ return (bool)GetValue( IsOverflowOpenProperty ); }
            set{ SetValue( IsOverflowOpenProperty, value ); }
        }

        public IValueConverter OverflowDataConverter
        {
            get{ return (IValueConverter)GetValue( OverflowDataConverterProperty ); }
            set{ SetValue( OverflowDataConverterProperty, value ); }
        }
        #endregion


        public ItemsControlOverflowable()
        {   
            // A reference-type default in the property metadata would be shared by every instance,
            // so each control gets its own collection here.
            OverflowingItemSources = new ObservableCollection<object>();
        }
        /// <summary>
        /// Determines whether each item in the itemscontrol should produce its own container.
        /// </summary>
        /// <returns>
        /// True if the item is it's own container, otherwise false because we override container generation.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride( object item )
        {   
            // Items that already are OverflowableItem serve as their own containers. Anything else
            // is wrapped in one from GetContainerForItemOverride.
            return item is OverflowableItem;
        }


        /// <summary>
        /// Returns an overflowable item to be used as a container for each item added to this items control.
        /// </summary>
        /// <returns></returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new OverflowableItem();   
        }

        /// <summary>
        /// Invoked when the template is applied to this control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template is changed at runtime we need
            // to stop tracking changes in the old overflowable panel.
            if( m_ChildOverflowablePanel != null )
                m_ChildOverflowablePanel.OverflowingItems.CollectionChanged -= 
                    new NotifyCollectionChangedEventHandler( OverflowingItems_CollectionChanged );
                
            m_ChildOverflowablePanel = GetTemplateChild( "PART_OverflowablePanel" ) as OverflowablePanel;

            // The new panel's list is mirrored by index, so entries from an earlier panel are
            // dropped before tracking starts.
            OverflowingItemSources.Clear();
            m_ChildOverflowablePanel.OverflowingItems.CollectionChanged += 
                new NotifyCollectionChangedEventHandler( OverflowingItems_CollectionChanged );
        }

        /// <summary>
        /// Tracks changes to the overflowing items collection and keeps the OverflowingItemSources up to date.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OverflowingItems_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            switch( e.Action )
            {   
                case NotifyCollectionChangedAction.Add:
                    // The panel inserts and removes one container at a time. Each event therefore
                    // carries a single item, and its index also applies to OverflowingItemSources,
                    // which keeps the two lists aligned by position.
                    object data = ( (OverflowableItem) e.NewItems[0] ).DataContext;
                    if( OverflowDataConverter != null )
                    {
                        // The converter gets object as the target type, no parameter and no
                        // culture.
                        data = OverflowDataConverter.Convert( data, typeof(object), null, null );
                    }
                    OverflowingItemSources.Insert( e.NewStartingIndex, data );
                    break;

                case NotifyCollectionChangedAction.Remove:
                    OverflowingItemSources.RemoveAt( e.OldStartingIndex );
                    break;

                default:
                throw new System.NotImplementedException();
            }
        }

        #region Dependency properties

        static readonly System.Type s_ThisType = typeof( ItemsControlOverflowable );

        public static readonly DependencyProperty OverflowingItemSourcesProperty =
            DependencyProperty.Register( "OverflowingItemSources", typeof( ObservableCollection<object> ), s_ThisType );

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register( "Orientation", typeof( Orientation ), s_ThisType );

        public static readonly DependencyProperty IsOverflowItemProperty =
            DependencyProperty.RegisterAttached( "IsOverflowItem", typeof( bool ), s_ThisType );

        public static readonly DependencyProperty HasOverflowItemsProperty =
            DependencyProperty.Register( "HasOverflowItems", typeof( bool ), s_ThisType );

        public static readonly DependencyProperty IsOverflowOpenProperty =
            DependencyProperty.Register( "IsOverflowOpen", typeof( bool ), s_ThisType );

        public static readonly DependencyProperty OverflowDataConverterProperty = 
            DependencyProperty.Register( "OverflowDataConverter", typeof( IValueConverter ), s_ThisType );

        #endregion
    }

    /// <summary>
    /// An overflowable item to be used within ItemsControlOverflowable.
    /// </summary>
    public class OverflowableItem: ContentControl
    {   
        #region Properties (Public)

        /// <summary>
        /// Gets/sets whether this item is currently unable to fit within 
        /// its associated ItemsControlOverflowable.
        /// </summary>
        public bool IsOverflowing
        {
            get{ return (bool)GetValue( IsOverflowingProperty ); }
            set{ SetValue( IsOverflowingProperty, value ); }
        }
        #endregion
        #region Construction

        public OverflowableItem()
        {            
        }
        #endregion

#region Dependency properties

        static readonly System.Type s_ThisType = typeof( OverflowableItem );

        public static readonly DependencyProperty IsOverflowingProperty = 
            DependencyProperty.Register( "IsOverflowing", typeof( bool ), s_ThisType );

#endregion
    }



    /// <summary>
    /// A panel that lays out child items horizontally, keeping track of items that are overflowing.
    /// </summary>
    public class OverflowablePanel: Panel
    {   
        /// <summary>
        /// Overflowing containers in child order, brought up to date on each measure pass.
        /// </summary>
        public ObservableCollection<OverflowableItem> OverflowingItems;

        /// <summary>
        /// Initializes a new instance of the OverflowablePanel class.
        /// </summary>
        public OverflowablePanel()
        {   
            OverflowingItems = new ObservableCollection<OverflowableItem>();
        }

        /// <summary>
        /// Measures the desired size of this instance by measuring its children.
        /// </summary>
        /// <param name="availableSize">The size that is available for this instance and its children.</param>
        /// <returns>The desired size of this instance.</returns>
        protected override Size MeasureOverride( Size availableSize )
        {   
            Size measuredSize = new Size();           
            bool overflowDetected = false;

            double totalWidthUsed = 0;
            double currentWidthUsed;
            bool overflowBegun = false;

            int startIndex;

            var children = InternalChildren;
            int itemCount = children.Count;
            int itemIndex = 0;

            // First pass through children gets the desired size until overflow (size too big)
            while( itemIndex < itemCount && !overflowBegun )
            {
                var child = children[itemIndex] as OverflowableItem;
                // Children that are not OverflowableItem take no width and are never marked
                // overflowing.
                if( child == null )
                {
                    itemIndex++;
                    continue;
                }

                // Each child is measured against the whole available size, not against the width
                // left over.
                child.Measure( availableSize );
                // The desired size of the parent is determined by the size of the children.
                currentWidthUsed = totalWidthUsed + child.DesiredSize.Width;
                // The test uses <=, so an item that exactly fills the remaining width still fits.
                // With 100 available and 60 used, a 40-wide item fits and a 41-wide one starts the
                // overflow.
                if( currentWidthUsed <= availableSize.Width )                    
                {   
                    totalWidthUsed = currentWidthUsed;
                    child.IsOverflowing = false;                    
                    measuredSize.Height = System.Math.Max( measuredSize.Height, child.DesiredSize.Height );
                    itemIndex++;
                }
                else
                {
                    overflowBegun = true;
                }
            }

            startIndex = itemIndex;
            // Width and height cover only the items that fit; overflowing items add nothing.
            measuredSize.Width = totalWidthUsed;

            // The last pass through the children designates the end of the children as to-be-overflowable.
            for( int i = startIndex; i < itemCount; i++ )
            {
                var child = children[i] as OverflowableItem;
                if( child != null )
                {
                    child.IsOverflowing = true;
                    overflowDetected = true;
                }
            }

            //remove all entries in OverflowingItems that are not in the children items anymore
            for( int i = 0; i < OverflowingItems.Count; i++ )
            {
                // A container left holding WPF's disconnected-item placeholder is marked not
                // overflowing, so the next check drops it.
                if( OverflowingItems[i].Content != null &&
                    OverflowingItems[i].Content.ToString() == "{DisconnectedItem}")
                {
                    OverflowingItems[i].IsOverflowing = false;
                }
                if( !OverflowingItems[i].IsOverflowing )
                {
                    OverflowingItems.RemoveAt( i );
                    // Step back so the item that moved into this slot is checked too.
                    i--;
                }
            }

            //add or shift all children that are not in the OverflowINgItems yet
            for( int i = startIndex; i < itemCount; i++ )
            {
                OverflowableItem child = children[i] as OverflowableItem;
                if( child == null )
                {
                    i++;
                    continue;
                }

                // OverflowingItems mirrors the children from startIndex on, in order, and an entry
                // is inserted only where its slot is empty or holds a different item. For example,
                // with five children and startIndex 3, a list left as [c4] becomes [c3, c4]: c3 is
                // inserted at 0, and c4 already sits at 1.
                if( OverflowingItems.Count <= i - startIndex || OverflowingItems[i - startIndex] != child )
                {
                    OverflowingItems.Insert( i - startIndex, child );
                }
            }


            // When there is no templated parent of this type, HasOverflowItems is left unchanged.
            if (ParentItemsControlOverflowable != null)
            {
                ParentItemsControlOverflowable.HasOverflowItems = overflowDetected;
            }
            return measuredSize; 
        }

        /// <summary>
        /// Positions child elements and determines a size for a OverflowablePanel.  
        /// </summary>
        /// <param name="arrangeSize">The final area in which to arrange child elements.</param>
        /// <returns>The actual size that is used after the operation.</returns>
        protected override Size ArrangeOverride( Size arrangeSize )
        {
            var children = InternalChildren;
            Rect childRect = new Rect( arrangeSize );
            double offset = 0;
            var itemCount = children.Count;

            // Allow each non-overflowing item to be arranged
            for( int i = 0; i < itemCount; i++ )
            {
                var child = children[i] as OverflowableItem;
                // Overflowing children get no slot in the row.
                if( child != null && !child.IsOverflowing )
                {                    
                    // X advances by the width of the previously arranged item, so items 30 and 50
                    // wide land at X 0 and X 30.
                    childRect.X += offset;
                    offset = child.DesiredSize.Width;
                    childRect.Width = offset;
                    // Never shorter than the arrange height, and taller if the item asks for more.
                    childRect.Height = System.Math.Max( arrangeSize.Height, child.DesiredSize.Height );
                    child.Arrange( childRect );
                }
            }

            // The whole arrange size is claimed, whatever width the items used.
            return arrangeSize;
        }   

        ItemsControlOverflowable ParentItemsControlOverflowable
        {
            // TemplatedParent is set only on elements created by a template; the cast yields null
            // for any other parent type.
            get{ return TemplatedParent as ItemsControlOverflowable; }
        }
    }
}
