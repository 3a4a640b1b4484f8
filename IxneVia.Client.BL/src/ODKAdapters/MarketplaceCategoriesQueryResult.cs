/*
 * Holds the result of a marketplace categories query: the category array and the query state. Both
 * can be read anywhere but set only inside the assembly, and a change notification is raised only
 * when a value actually changes. Every get and set first calls Service.CheckSync.
 */
namespace IxneVia.Client.BL.ODKAdapters
{
    public class MarketplaceCategoriesQueryResult : MarketplaceResult
    {
        public MarketplaceCategoriesQueryResult(MarketplaceService i_Service)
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

                // Arrays compare by reference, so assigning a new array with identical contents
                // still raises the Categories notification.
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

                // Enum values compare by value, so setting the current state again raises nothing.
                if(m_QueryDataState != value)
                {
                    m_QueryDataState = value;
                    onPropertyChanged("QueryDataState");
                }
            }
        }
    }
}
