/*
 * Merges several observable collections into one flat list. AddCollection copies an inner
 * collection's current items and then subscribes, so later Add, Remove and Replace changes are
 * mirrored. Move is ignored. A Reset from any inner collection empties the whole composite and
 * detaches it from every inner collection. The finalizer also detaches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace IxneVia.BL.Interfaces.DataStructures
{
    public class CompositeObservableCollection<T> : BindObservCollection<T>
    {
        /// <summary>
        /// Inner collections are kept so that their handlers can be detached later.
        /// </summary>
        private List<ObservableCollection<T>> m_InnerCollections = new List<ObservableCollection<T>>();

        public CompositeObservableCollection()
            : base()
        {

        }

        public void AddCollection(ObservableCollection<T> i_Collection)
        {
            foreach (T item in i_Collection)
            {
                base.Add(item);
            }

            m_InnerCollections.Add(i_Collection);
            i_Collection.CollectionChanged += new NotifyCollectionChangedEventHandler(i_Collection_CollectionChanged);
        }

        ~CompositeObservableCollection()
        {
            disbandCollections();
        }

        private void disbandCollections()
        {
            foreach (ObservableCollection<T> collection in m_InnerCollections)
            {
                // Removing a newly created delegate works because delegates compare equal by
                // target and method.
                collection.CollectionChanged -= new NotifyCollectionChangedEventHandler(i_Collection_CollectionChanged);
            }
            m_InnerCollections.Clear();
        }


        private void i_Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (T item in e.NewItems)
                    {
                        // base.Add raises this composite's own notification to its subscribers.
                        base.Add(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (T item in e.OldItems)
                    {
                        // Remove deletes the first equal item, so if A and B both hold item x and
                        // A removes it, one copy of x remains.
                        base.Remove(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    //can't distinguish in this case so remove all old adding new
                    foreach (T item in e.OldItems)
                    {
                        // The old items are removed and the new ones appended, so a replaced item
                        // moves to the end of the composite.
                        base.Remove(item);
                    }
                    foreach (T item in e.NewItems)
                    {
                        base.Add(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // The composite's order does not track the order inside each inner collection,
                    // so moves are ignored.
                    break;
                case NotifyCollectionChangedAction.Reset:
                    {
                        // For example, with A and B merged, A.Clear() also empties B's items out
                        // of the composite, and after that neither A nor B is followed.
                        this.Clear();
                        disbandCollections();
                        break;
                    }
            }
        }
    }
}
