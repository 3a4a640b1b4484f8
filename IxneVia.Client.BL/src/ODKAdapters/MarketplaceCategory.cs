/*
 * Wraps one marketplace category's data with an image file name that notifies listeners only when
 * it actually changes; StartDownloadImages hands the category to the service's image download, and
 * only code in this assembly can set the name.
 */
using IxneVia.Client.API;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class MarketplaceCategory : MarketplaceBaseNotifiable
    {
        private string m_ImageFilename;

        public string ImageFilename
        {
            get { return m_ImageFilename; }
            internal set
            {
                if (m_ImageFilename != value)
                {
                    m_ImageFilename = value;
                    onPropertyChanged("ImageFilename");
                }
            }
        }

        public MarketplaceCategory(MarketplaceService i_Service, MarketplaceCategoryData i_CategoryData) :
            base(i_Service)
        {
            CategoryData = i_CategoryData;
        }

        public void StartDownloadImages()
        {
            Service.downloadImage_OMT(this);
        }

        public MarketplaceCategoryData CategoryData { get; private set; }
    }
}
