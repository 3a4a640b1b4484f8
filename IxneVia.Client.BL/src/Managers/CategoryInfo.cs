/*
 * Holds a category's id, title and marketplace file, and shows its title when converted to text.
 */
namespace IxneVia.Client.BL.Managers
{
    public class CategoryInfo
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public MarketplaceFileInfo File { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }
}
