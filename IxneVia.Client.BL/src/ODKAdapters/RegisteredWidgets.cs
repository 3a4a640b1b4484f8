/*
 * Links an Id to the widget IDs registered under it.
 */
namespace IxneVia.Client.BL.ODKAdapters
{
    public class RegisteredWidgets
    {
        public string Id { get; set; }
        public string[] WidgetIds { get; set; }
    }
}
