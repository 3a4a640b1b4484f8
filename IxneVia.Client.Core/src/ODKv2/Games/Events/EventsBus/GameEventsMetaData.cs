/*
 * Immutable description of one game event, holding its feature, its name and optional data, all
 * fixed at construction.
 */
namespace IxneVia.Client.Core.ODKv2.Games.Events.EventsBus
{
    public class GameEventsMetaData
    {
        public string Feature { get; private set; }
        public string Name { get; private set; }
        public object Data { get; private set; }

        public GameEventsMetaData(string feature, string name, object data = null)
        {
            Feature = feature;
            Name = name;
            Data = data;
        }
    }
}
