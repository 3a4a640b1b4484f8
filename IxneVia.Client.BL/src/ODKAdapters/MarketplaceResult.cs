/*
 * Holds the state of a marketplace operation for bound views. State raises PropertyChanged only
 * when its value actually changes, while IsDownloadResult is a plain flag with no notification at
 * all.
 */
namespace IxneVia.Client.BL.ODKAdapters
{
    public class MarketplaceResult : MarketplaceBaseNotifiable
    {
        private eMarketplaceResultState m_State;

        public MarketplaceResult(MarketplaceService i_Service)
            : base(i_Service)
        {
        }

        public bool IsDownloadResult { get; set; }

        public eMarketplaceResultState State
        {
            get
            {
                return m_State;
            }
            set
            {
                if (m_State != value)
                {
                    m_State = value;
                    onPropertyChanged("State");
                }
            }
        }
    }
}
