/*
 * Gives marketplace view models a shared base. It keeps the MarketplaceService passed to the
 * constructor for subclasses to use, and lets them raise PropertyChanged by property name so that
 * bound views refresh.
 */
using System.ComponentModel;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class MarketplaceBaseNotifiable : INotifyPropertyChanged
    {
        private MarketplaceService m_Service;
        protected MarketplaceService Service
        {
            get
            {
                return m_Service;
            }
        }

        public MarketplaceBaseNotifiable(MarketplaceService i_Service)
        {
            m_Service = i_Service;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is subscribed, so subclasses can call it at any time,
        /// including from constructors.
        /// </summary>
        protected void onPropertyChanged(string i_PropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(i_PropertyName));
        }
    }
}
