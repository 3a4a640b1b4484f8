/*
 * Contract that receives game events and info, in both parsed and native forms, with each call
 * tagged by the game id.
 */
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.ODKv2.Games.Events.EventsBus;

namespace IxneVia.Client.Core.ODKv2.Games.Events.EventsBus
{
    public interface IGameEventsConsumer
    {
         void OnEvent(int game_id, GameEventsMetaData data);
         void OnInfo(int game_id, global::ODKv2API.OdkV2GameEventsInfo metaData);
         /// <summary>
         /// Native events carry their name and data as raw strings.
         /// </summary>
         void OnNativeEvent(int game_id, string name, string data);
         void OnNativeInfo(int game_id, global::ODKv2API.OdkV2GameEventsInfo metaData);
    }
}
