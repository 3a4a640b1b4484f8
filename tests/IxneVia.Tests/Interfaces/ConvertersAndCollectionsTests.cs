using System;
using System.Collections.ObjectModel;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums.Converters;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.ODKv2.AppSettings;
using IxneVia.BL.Interfaces.Service;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests.Interfaces
{
    // JSON converters on the stored app and game data, and the keyed observable collection.
    public class ConvertersAndCollectionsTests
    {
        [Fact]
        public void StoredAppAndGameDataReadTheirVersionAndDateThroughTheConverters()
        {
            var app = JsonConvert.DeserializeObject<LocalAppData>("{\"UID\":\"a\",\"Version\":\"1.2.3\",\"InstallState\":\"Installed\"}");
            Assert.Equal(new Version(1, 2, 3), app.Version);
            Assert.Contains("\"Version\":\"1.2.3\"", JsonConvert.SerializeObject(app));

            var game = new InstalledGameData { GameId = 42, LastPlayed = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc) };
            Assert.Contains("\"LastPlayed\":\"2020-05-06T07:08:09.0000000Z\"", JsonConvert.SerializeObject(game));
        }

        [Fact]
        public void UnreadableValuesFallBackInsteadOfFailingTheLoad()
        {
            Assert.Null(JsonConvert.DeserializeObject<LocalAppData>("{\"Version\":5}").Version);
            Assert.Equal(default(DateTime), JsonConvert.DeserializeObject<InstalledGameData>("{\"LastPlayed\":\"not a date\"}").LastPlayed);
            Assert.Equal(eLaunchEventType.Unknown, JsonConvert.DeserializeObject<LaunchEvent>("{\"event\":\"somethingNew\"}").Event);
            Assert.Equal(eLaunchEventType.AllGamesLaunch, JsonConvert.DeserializeObject<LaunchEvent>("{\"event\":\"allgameslaunch\"}").Event);
        }

        [Fact]
        public void LaunchEventDataBecomesTypedSettingsByEventType()
        {
            var ev = JsonConvert.DeserializeObject<LaunchEvent>("{\"event\":\"LaunchWithIxnevia\",\"event_data\":{}}");
            ev.ParseData(default(System.Runtime.Serialization.StreamingContext));
            Assert.Null(ev.EventData);

            ev = JsonConvert.DeserializeObject<LaunchEvent>("{\"event\":\"AllGamesLaunch\",\"event_data\":{}}");
            ev.ParseData(default(System.Runtime.Serialization.StreamingContext));
            Assert.True(((LaunchGameEventSettings)ev.EventData).ShouldLaunchForAllGames);
        }

        private class Item : IUniqueObject
        {
            public Item(string key) { Key = key; }
            public object Key { get; }
        }

        [Fact]
        public void KeyedCollectionFollowsAddsRemovesAndClears()
        {
            var items = new BOCDictionary<Item>();
            var a = new Item("a");
            items.Add(a);
            items.Add(new Item("b"));
            Assert.True(items.ContainsKey("a"));
            Assert.Same(a, items["a"]);

            items.Remove(a);
            Assert.False(items.ContainsKey("a"));
            Assert.Throws<ArgumentException>(() => items.Add(new Item("b")));

            items.Clear();
            Assert.False(items.ContainsKey("b"));
        }

        [Fact]
        public void PermissionsTravelAsAnArrayOfNames()
        {
            var converter = new MyPermissionsConverter();
            Assert.Equal("[\"Camera\",\"Logging\"]", JsonConvert.SerializeObject(Permissions.Camera | Permissions.Logging, converter));
            Assert.Equal(Permissions.Microphone | Permissions.Logging, JsonConvert.DeserializeObject<Permissions>("[\"microphone\",\"Logging\"]", converter));
            Assert.Equal((Permissions)0, JsonConvert.DeserializeObject<Permissions>("\"Camera\"", converter));
            Assert.ThrowsAny<Exception>(() => JsonConvert.DeserializeObject<Permissions>("[\"NoSuchPermission\"]", converter));
        }

        [Fact]
        public void CompositeCollectionMirrorsItsInnerCollections()
        {
            var first = new ObservableCollection<string> { "a" };
            var second = new ObservableCollection<string>();
            var all = new CompositeObservableCollection<string>();
            all.AddCollection(first);
            all.AddCollection(second);

            second.Add("b");
            first.Remove("a");
            second[0] = "c";
            Assert.Equal(new[] { "c" }, all);
        }
    }
}
