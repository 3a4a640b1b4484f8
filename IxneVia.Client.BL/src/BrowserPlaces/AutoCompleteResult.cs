/*
 * Holds one suggestion row: its kind, URL and title. ToString returns the URL, so a row prints as
 * its address.
 */
namespace IxneVia.Client.BL.BrowserPlaces
{
    public class AutoCompleteResult
    {
        public enum AutoCompleteResultTypes
        {
            History = 0,
            Bookmark = 1,
            Search = 2,
        }

        public AutoCompleteResultTypes AutoCompleteResultType { get; set; }
        public string FullUrl { get; set; }
        public string Title { get; set; }

        public override string ToString()
        {
            return FullUrl;
        }
    }
}
