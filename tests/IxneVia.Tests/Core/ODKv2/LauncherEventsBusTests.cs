using System;
using System.Collections.Generic;
using IxneVia.Client.Core.ODKv2.Games;
using IxneVia.Client.Core.ODKv2.Games.Launchers.EventsBus;
using Xunit;

namespace IxneVia.Tests.Core.ODKv2
{
    public class LauncherEventsBusTests
    {
        private class Consumer : ILauncherEventsConsumer
        {
            public readonly List<string> Received = new List<string>();
            public string UniqueId { get; set; }
            public virtual void OnEvent(LauncherEventsMetaData metaData, object data) => Received.Add("event:" + metaData.Feature);
            public virtual void OnInfo(LauncherEventsMetaData metaData, object data) => Received.Add("info:" + metaData.Feature);
        }

        private sealed class FailingConsumer : Consumer
        {
            public override void OnEvent(LauncherEventsMetaData metaData, object data) => throw new InvalidOperationException();
        }

        private sealed class ProducingConsumer : Consumer, ILauncherEventsProducer
        {
            public void AppendInfo(int launcherId, InfoMap infoMap) { }
        }

        [Fact]
        public void Events_ReachOtherConsumers_NotTheirProducer()
        {
            var producer = new ProducingConsumer { UniqueId = "p" };
            var failing = new FailingConsumer { UniqueId = "f" };
            var consumer = new Consumer { UniqueId = "c" };
            var bus = LauncherEventsBus.Instance;
            bus.Register((ILauncherEventsProducer)producer);
            bus.Register((ILauncherEventsConsumer)producer);
            bus.Register(failing);
            bus.Register(consumer);
            try
            {
                bus.TriggerEvent(producer, new LauncherEventsMetaData(10902, "game_info"), new { });
                bus.UpdateInfo(producer, new LauncherEventsMetaData(10902, "summoner_info"), new { });

                Assert.Equal(new[] { "event:game_info", "info:summoner_info" }, consumer.Received);
                Assert.Empty(producer.Received);
            }
            finally
            {
                bus.Unregister((ILauncherEventsConsumer)producer);
                bus.Unregister((ILauncherEventsProducer)producer);
                bus.Unregister(failing);
                bus.Unregister(consumer);
            }
        }
    }
}
