/*
 * Carries the packages returned by a marketplace query on top of the shared result state.
 * Replacing the Packages array with a different reference raises a change notification, while
 * changing its elements raises none.
 */
namespace IxneVia.Client.BL.ODKAdapters
{
    public class MarketplacePackageQueryResult : MarketplaceResult
    {
        private MarketplacePackage[] m_Packages;

        public MarketplacePackageQueryResult(MarketplaceService i_Service)
            : base(i_Service)
        {
        }

        public MarketplacePackage[] Packages
        {
            get { return m_Packages; }
            internal set
            {
                if (m_Packages != value)
                {
                    m_Packages = value;
                    onPropertyChanged("Packages");
                }
            }
        }
    }
}
