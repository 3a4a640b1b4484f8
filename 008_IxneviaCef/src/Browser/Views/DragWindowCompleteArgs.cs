using ODKv2API;

namespace Ixnevia.Cef.Browser.Views
{
    /// <summary>The end of a window drag that page script started: how far the window moved.</summary>
    public class DragWindowCompleteArgs : JSFunctionBaseResult
    {
        public int HorizontalChange { get; set; }

        public int VerticalChange { get; set; }
    }
}
