/*
 * Contract for an events producer identified by a unique string id.
 */
namespace IxneVia.Client.Core.ODKv2.Games.Events.EventsBus
{
    public interface IGameEventsProducer
    {
        string UniqueId { get; }
    }
}
