using Newtonsoft.Json.Linq;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.Core.ODKv2.Games.Events.EventsBus
{
    /// <summary>
    /// This is the central point of game events. Game events producers and consumers can register in this bus to recieve and send events to internal and external app/extensions
    /// </summary>
    public class GameEventsBus
    {
        private static readonly IxneVia.Client.CommonUtils.Logging.ILogger _logger = IxneVia.Client.CommonUtils.Logging.LogHelper.GetLogger();
        /// <summary>
        /// Consumers and producers are kept in sets, so registering the same instance twice has no
        /// extra effect and it receives each event once.
        /// </summary>
        private readonly HashSet<IGameEventsConsumer> _consumers = new HashSet<IGameEventsConsumer>();
        private readonly HashSet<IGameEventsProducer> _producers = new HashSet<IGameEventsProducer>();
        /// <summary>
        /// Lazy creation gives one bus per process, built on first use of Instance; the private
        /// constructor keeps anyone else from making a second bus.
        /// </summary>
        private static readonly Lazy<GameEventsBus> _instance = new Lazy<GameEventsBus>(() => new GameEventsBus());

        public static GameEventsBus Instance => _instance.Value;

        private GameEventsBus() { }

        public void Register(IGameEventsConsumer consumer)
        {
            // Registering locks the same set that the broadcast loops lock, so adding a consumer
            // waits for any dispatch in progress and never changes the set during enumeration.
            lock (_consumers)
            {
                _consumers.Add(consumer);
            }
        }

        public void Unregister(IGameEventsConsumer consumer)
        {
            // A null consumer is ignored here, but Register does not check for null.
            if (consumer == null) { return; }
            lock (_consumers)
            {
                _consumers.Remove(consumer);
            }
        }

        /// <summary>
        /// Can be used by game events producers to pass events from game to the eventsbus for consumption by events consumers. Use this instead of calling Ixnevia.Events.InvokeForApp API for supporting external APIs
        /// </summary>
        /// <param name="producer"></param>
        /// <param name="gameClassId"></param>
        /// <param name="metaData"></param>
        public void TriggerEvent(IGameEventsProducer producer, int gameClassId, GameEventsMetaData metaData)
        {
            // Consumers are called while the lock is held, so a consumer that registers or
            // unregisters on another thread from inside OnEvent would wait for this loop to
            // finish.
            lock(_consumers)
            {
                foreach (var eventsConsumer in _consumers.ToList())
                {
                    try
                    {
                        // A producer that also implements the consumer interface is skipped by
                        // reference, so it does not receive its own event.
                        if (producer == eventsConsumer) { continue; } // do not send back events to their producer
                        eventsConsumer.OnEvent(gameClassId, metaData);
                    }
                    catch (Exception ex) { } //do not let an error on one consumer stop the others
                }
            }

            // we support one event per metadata object, so we send it as array with 1 value
            var eventsArray = new JArray();
            // The app-facing event is always sent after the in-process consumers, with null Data
            // turned into an empty string. producer.UniqueId is read here, so a null producer
            // fails at this point, after the consumers have run.
            var innerEvent = new JObject();
            innerEvent["name"] = metaData.Name;
            innerEvent["data"] = metaData.Data?.ToString() ?? "";
            eventsArray.Add(innerEvent);
            IxneviaGameEvents.InvokeForAppsAndClean(gameClassId, "onNewEvents", new { events = eventsArray }, metaData.Feature, producer.UniqueId);
        }

        /// <summary>
        /// Can be used by game events producers to pass info events from game to the eventsbus for consumption by events consumers. Use this instead of calling Ixnevia.Events.InvokeForApp API for supporting external APIs
        /// </summary>
        /// <param name="producer"></param>
        /// <param name="gameClassId"></param>
        /// <param name="metaData"></param>
        public void UpdateInfo(IGameEventsProducer producer, int gameClassId, ODKv2API.OdkV2GameEventsInfo metaData) 
        {
            lock (_consumers)
            {
                foreach (var eventsConsumer in _consumers.ToList())
                {
                    try
                    {
                        if (producer == eventsConsumer) { continue; } // do not send back events to their producer
                        eventsConsumer.OnInfo(gameClassId, metaData);
                    }
                    catch (Exception ex) { } //do not let an error on one consumer stop the others
                }
            }

            // Apps receive the info twice: once as an array of flat records under onInfoUpdates,
            // and once nested as category, then key, then value under onInfoUpdates2.
            var infoArray = new JArray();
            var info = new JObject();
            info["category"] = metaData.category;
            info["key"] = metaData.key;
            info["value"] = metaData.value;
            info["feature"] = metaData.feature;
            infoArray.Add(info);
            IxneviaGameEvents.InvokeForAppsAndClean(gameClassId, $"onInfoUpdates", new { info = infoArray }, metaData.feature, producer.UniqueId);

            //back support. This event is being used by some apps, so we continue to support it for not losing functionality
            var inners = new JObject();
            var categoryInfo = new JObject();
            var keyValue = new JObject();

            // In the nested form a null key or category would throw, because JObject does not
            // allow a null property name.
            keyValue[metaData.key] = metaData.value;
            categoryInfo[metaData.category] = keyValue;
            inners["info"] = categoryInfo;
            inners["feature"] = metaData.feature;
            IxneviaGameEvents.InvokeForAppsAndClean(gameClassId, $"onInfoUpdates2", inners, metaData.feature, producer.UniqueId);
        }

        /// <summary>
        /// Native events go only to in-process consumers and are not forwarded to apps. There is no
        /// producer argument, so nothing is filtered out.
        /// </summary>
        public void TriggerNativeEvent(int gameClassId, string name, string data)
        {
            lock (_consumers)
            {
                foreach (var eventsConsumer in _consumers.ToList())
                {
                    try
                    {
                        eventsConsumer.OnNativeEvent(gameClassId, name, data);
                    }
                    catch (Exception ex) { } //do not let an error on one consumer stop the others
                }
            }
        }

        /// <summary>
        /// Like TriggerNativeEvent, this reaches registered consumers only.
        /// </summary>
        public void UpdateInfoNative(int gameClassId, ODKv2API.OdkV2GameEventsInfo metaData)
        {
            lock (_consumers)
            {
                foreach (var eventsConsumer in _consumers.ToList())
                {
                    try
                    {
                        eventsConsumer.OnNativeInfo(gameClassId, metaData);
                    }
                    catch (Exception ex) { } //do not let an error on one consumer stop the others
                }
            }
        }
    }
}
