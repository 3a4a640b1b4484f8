namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// The result of dragging an app's window: whether the drag completed, why not, and by how
    /// many pixels the window moved.
    /// </summary>
    public class DragWindowCompleteArgs
    {
        public bool Success { get; set; }

        public string Error { get; set; }

        public int HorizontalChange { get; set; }

        public int VerticalChange { get; set; }
    }
}
