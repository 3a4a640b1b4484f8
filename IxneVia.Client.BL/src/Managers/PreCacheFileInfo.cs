/*
 * Describes one file to pre-cache; PromotionsMessageDisplayInfo fills Url, MD5 and Id, while
 * Failed stays false.
 */
namespace IxneVia.Client.BL.Managers
{
    public class PreCacheFileInfo
    {
        public string Url { get; set; }
        public string MD5 { get; set; }
        public string Id { get; set; }
        public bool Failed { get; set; }
    }
}
