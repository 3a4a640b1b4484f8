using System;
using System.Collections.Generic;

namespace IxneVia.Client.Core.ODKv2.Games.Launchers.EventsBus
{
    /// <summary>
    /// Passes launcher events and info from the producers (launcher event provider apps) to the
    /// registered consumers; a consumer that is also the producer is skipped.
    /// </summary>
    public class LauncherEventsBus
    {
        private static readonly Lazy<LauncherEventsBus> _instance = new Lazy<LauncherEventsBus>(() => new LauncherEventsBus());
        private readonly HashSet<ILauncherEventsProducer> _producers = new HashSet<ILauncherEventsProducer>();
        private readonly HashSet<ILauncherEventsConsumer> _consumers = new HashSet<ILauncherEventsConsumer>();

        public static LauncherEventsBus Instance => _instance.Value;

        private LauncherEventsBus() { }

        public void Register(ILauncherEventsProducer producer)
        {
            lock (_producers)
            {
                _producers.Add(producer);
            }
        }

        public void Unregister(ILauncherEventsProducer producer)
        {
            if (producer == null) { return; }
            lock (_producers)
            {
                _producers.Remove(producer);
            }
        }

        public void Register(ILauncherEventsConsumer consumer)
        {
            lock (_consumers)
            {
                _consumers.Add(consumer);
            }
        }

        public void Unregister(ILauncherEventsConsumer consumer)
        {
            if (consumer == null) { return; }
            lock (_consumers)
            {
                _consumers.Remove(consumer);
            }
        }

        public void TriggerEvent(ILauncherEventsProducer producer, LauncherEventsMetaData metaData, object data)
        {
            ForEachConsumer(producer, x => x.OnEvent(metaData, data));
        }

        public void UpdateInfo(ILauncherEventsProducer producer, LauncherEventsMetaData metaData, object data)
        {
            ForEachConsumer(producer, x => x.OnInfo(metaData, data));
        }

        private void ForEachConsumer(ILauncherEventsProducer producer, Action<ILauncherEventsConsumer> action)
        {
            lock (_consumers)
            {
                foreach (var consumer in _consumers)
                {
                    if (ReferenceEquals(consumer, producer)) { continue; }
                    try
                    {
                        action(consumer);
                    }
                    catch (Exception) { } // one failing consumer does not stop the others
                }
            }
        }
    }
}
