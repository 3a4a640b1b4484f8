/*
 * Extends ObservableCollection so that collection-change notifications reach each subscriber on
 * that subscriber's dispatcher thread. The overridden event stores subscribers here, and the
 * overridden OnCollectionChanged raises them without calling the base implementation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace IxneVia.BL.Interfaces.DataStructures
{
    public class BindObservCollection<T> : ObservableCollection<T>
    {
        public BindObservCollection( IEnumerable<T> collection) : base(collection)
        {

        }

        public BindObservCollection() : base()
        {

        }

        /// <summary>
        /// This override keeps its own subscriber list, which is raised only by the
        /// OnCollectionChanged below.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The reentrancy block is held for the whole delivery, including cross-thread Invokes
            // that wait for the target thread.
            using (BlockReentrancy())
            {
                // Copying the event to a local fixes the subscriber set for this notification even
                // if handlers subscribe or unsubscribe during it.
                NotifyCollectionChangedEventHandler eventHandler = CollectionChanged;
                if (eventHandler == null)
                {
                    return;
                }
                Delegate[] delegates = eventHandler.GetInvocationList();
                // Walk thru invocation list
                foreach (NotifyCollectionChangedEventHandler handler in delegates)
                {
                    // Handlers without a DispatcherObject target, or on the current thread, run
                    // inline. Others run synchronously on the target's dispatcher at DataBind
                    // priority.
                    DispatcherObject dispatcherObject = handler.Target as DispatcherObject;
                    // If the subscriber is a DispatcherObject and different thread
                    if (dispatcherObject != null && dispatcherObject.CheckAccess() == false)
                    {
                        // Invoke handler in the target dispatcher's thread
                        dispatcherObject.Dispatcher.Invoke(DispatcherPriority.DataBind,
                            handler, this, e);
                    }
                    else // Execute handler as is
                    {
                        handler(this, e);
                    }
                }
            }
        }
    }
}
