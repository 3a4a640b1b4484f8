/*
 * Plain data giving an anchor position with X and Y offsets.
 */
namespace IxneVia.Client.Core.ViewModels
{
    public class SpecialAnchoring
    {
        public eAnchorPosition Position { get; set; }
        public double XDelta { get; set; }
        public double YDelta { get; set; }
    }
}
