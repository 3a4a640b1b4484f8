/*
 * Holds the result of a marketplace game categories query, with the same behavior as the plain
 * categories result: assembly-only setters, notifications only on actual change, and
 * Service.CheckSync before every get and set.
 */
namespace IxneVia.Client.BL.ODKAdapters
{
    public class MarketplaceGameCategoriesQueryResult : MarketplaceResult
    {
        public MarketplaceGameCategoriesQueryResult(MarketplaceService i_Service)
            :base(i_Service)
        {
        }

        private MarketplaceCategory[] m_Categories;
        private eCategoriesQueryDataState m_QueryDataState;

        public MarketplaceCategory[] Categories
        {
            get
            {
                Service.CheckSync();
                return m_Categories;
            }

            internal set
            {
                Service.CheckSync();

                // Reference comparison: a new array with the same contents still counts as a
                // change and notifies.
                if(m_Categories != value)
                {
                    m_Categories = value;
                    onPropertyChanged("Categories");
                }
            }
        }

        public eCategoriesQueryDataState QueryDataState
        {
            get
            {
                Service.CheckSync();
                return m_QueryDataState;
            }

            internal set
            {
                Service.CheckSync();

                // Setting the state it already has is ignored, so listeners only hear of real
                // transitions.
                if(m_QueryDataState != value)
                {
                    m_QueryDataState = value;
                    onPropertyChanged("QueryDataState");
                }
            }
        }
    }
}
