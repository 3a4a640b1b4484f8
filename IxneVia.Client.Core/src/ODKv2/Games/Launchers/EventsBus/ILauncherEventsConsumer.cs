/*
 * Contract that receives launcher events and info as metadata plus untyped data, and is identified
 * by a unique id.
 */
namespace IxneVia.Client.Core.ODKv2.Games.Launchers.EventsBus
{
    public interface ILauncherEventsConsumer
    {
        void OnEvent(LauncherEventsMetaData metaData, object data);
        void OnInfo(LauncherEventsMetaData metaData, object data);
        /// <summary>
        /// The unique id identifies this consumer.
        /// </summary>
        string UniqueId { get; }
    }
}
