/*
 * Holds the sort direction of one column, keyed by its ID string so it can sit in a keyed
 * collection of unique objects. It raises PropertyChanged only when the direction really changes.
 */
using System.ComponentModel;
using IxneVia.BL.Interfaces.DataStructures;
using System.Windows.Threading;

namespace IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels
{
    public class ColumnSortDirectionData : IUniqueObject, INotifyPropertyChanged
    {
        #region Properties
        public string ID { get; set; }

        private ListSortDirection? m_SortDirection;
        /// <summary>
        /// Nullable, so null is a valid state distinct from both directions. Assigning the current
        /// value again raises no event.
        /// </summary>
        public ListSortDirection? SortDirection
        {
            get { return m_SortDirection; }
            set
            {
                bool isValueChanged = value != m_SortDirection;
                if (isValueChanged)
                {
                    m_SortDirection = value;
                    onPropertyChanged("SortDirection");
                }
            }
        }

        /// <summary>
        /// Returns ID, so keyed lookups depend on ID staying unchanged while the object is in a
        /// collection.
        /// </summary>
        public object Key
        {
            get { return ID; }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// If the last handler's target is a DispatcherObject on another thread, the event is
        /// posted to that dispatcher. Otherwise it is raised directly.
        /// </summary>
        protected virtual void onPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                var dispatcherObject = PropertyChanged.Target as DispatcherObject;
                var e = new PropertyChangedEventArgs(propertyName);

                if (dispatcherObject != null && !dispatcherObject.Dispatcher.CheckAccess())
                {
                    dispatcherObject.Dispatcher.BeginInvoke(PropertyChanged, this, e);
                }
                else
                {
                    // we want to alert that a simple property has changed  
                    PropertyChanged(this, e);
                }
            }
        }
        #endregion
    }
}
