/*
 * Contract for a producer that appends an info map for a given launcher id.
 */
namespace IxneVia.Client.Core.ODKv2.Games.Launchers.EventsBus
{
    public interface ILauncherEventsProducer
    {
        void AppendInfo(int launcherId, InfoMap infoMap);
        string UniqueId { get; }
    }
}
