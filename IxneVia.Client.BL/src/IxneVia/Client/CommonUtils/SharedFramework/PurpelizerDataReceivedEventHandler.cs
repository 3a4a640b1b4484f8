/*
 * Declares the handler signature for events that deliver a PurpelizerDataReceivedEventArgs.
 */
namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public delegate void PurpelizerDataReceivedEventHandler(object sender, PurpelizerDataReceivedEventArgs e);
}
