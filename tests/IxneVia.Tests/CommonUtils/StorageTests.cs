using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using IxneVia.Client.CommonUtils.SharedFramework;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    [Collection("CommonUtils threads")]
    public class StorageTests
    {
        public class Order
        {
            public string Name { get; set; }
            public int Count;
            public DateTime When { get; set; }
            public List<string> Tags { get; set; }
        }

        public class RushOrder : Order
        {
            public int Priority;
        }

        public class PageGeneral : SettingsPageBase
        {
            public SettingsProperty<int> Volume = new SettingsProperty<int>(50);
            public SettingsProperty<string> Language = new SettingsProperty<string>("en");
            public SettingsProperty<JObject> Extra = new SettingsProperty<JObject>(null);

            public PageGeneral(AppSettingsBase i_Settings) : base(i_Settings) { }
        }

        private static string NewFolder() => Path.Combine(Path.GetTempPath(), "ixnevia-" + Guid.NewGuid().ToString("N"));

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        [Fact]
        public void AnAppFolderIsComparedInAbsoluteFormAndNamesLoseInvalidCharacters()
        {
            string root = Path.Combine(Path.GetTempPath(), "ixnevia-paths");
            string folder = IxneVia.Client.CommonUtils.PathUtils.NormalizePath(Path.Combine(root, "Videos", "App") + Path.DirectorySeparatorChar);
            Assert.Equal(Path.Combine(root, "Videos", "App"), folder);
            Assert.StartsWith(folder, IxneVia.Client.CommonUtils.PathUtils.NormalizePath(Path.Combine(root, "Videos", ".", "App", "clip.mp4")));
            Assert.False(IxneVia.Client.CommonUtils.PathUtils.NormalizePath(Path.Combine(root, "Videos", "App", "..", "..", "secret.txt")).StartsWith(folder));
            Assert.Equal("ab", IxneVia.Client.CommonUtils.PathUtils.ValidateNamePathString(" a/b\0 "));
        }

        [Fact]
        public void ObjectsRoundTripThroughTheXmlSerializer()
        {
            var serializer = new XmlSerializer { Flags = XmlSerializerFlags.ReadableXml | XmlSerializerFlags.UseAttribute };
            serializer.AddType<Order>();
            serializer.AddType<List<string>>();
            var order = new Order { Name = "a<b", Count = 3, When = new DateTime(2024, 1, 2, 3, 4, 5, 6, DateTimeKind.Utc), Tags = new List<string> { "x", "y" } };
            var stream = new MemoryStream();
            serializer.SerializeList(stream, new[] { order });

            var read = new List<Order>();
            serializer.DeserializeList(new MemoryStream(stream.ToArray()), read);

            Assert.Equal("a<b", read[0].Name);
            Assert.Equal(3, read[0].Count);
            Assert.Equal(order.When, read[0].When.ToUniversalTime());
            Assert.Equal(new[] { "x", "y" }, read[0].Tags);
            Assert.True(XmlSerializer.SerializewiseEquals(order, read[0], null));

            // The parsed document is handed back only when KeepXmlDocument asks for it.
            serializer.DeserializeList(new MemoryStream(stream.ToArray()), read, out System.Xml.XmlDocument document);
            Assert.Null(document);
            serializer.Flags |= XmlSerializerFlags.KeepXmlDocument;
            serializer.DeserializeList(new MemoryStream(stream.ToArray()), read, out document);
            Assert.StartsWith("Array", document.DocumentElement.Name);
        }

        [Fact]
        public void AListOfDerivedAndBaseItemsReadsBackEachItemAsItsOwnType()
        {
            var serializer = new XmlSerializer { Flags = XmlSerializerFlags.ReadableXml | XmlSerializerFlags.UseAttribute };
            serializer.AddType<Order>();
            serializer.AddType<RushOrder>();
            var stream = new MemoryStream();
            serializer.SerializeList(stream, new Order[] { new RushOrder { Name = "r", Count = 1, Priority = 9 }, new Order { Name = "o", Count = 2 } });

            var read = new List<Order>();
            serializer.DeserializeList(new MemoryStream(stream.ToArray()), read);

            Assert.Equal(9, Assert.IsType<RushOrder>(read[0]).Priority);
            Assert.IsType<Order>(read[1]);
            Assert.Equal(new[] { "r", "o" }, read.Select(o => o.Name));
        }

        [Fact]
        public void ASettingsPageKeepsWhatDiffersFromItsDefaultsInItsFile()
        {
            var settings = new AppSettingsBase(NewFolder());
            var page = new PageGeneral(settings);
            Assert.Equal(50, page.Volume.Value);
            page.Volume.Value = 70;
            page.Extra.Value = JObject.Parse("{\"a\":1}");
            page.Volume.SetValue("loud");
            Assert.Equal(70, page.Volume.Value);
            page.SaveAsync();

            string file = settings.GetPageFilename(page);
            for (int i = 0; i < 100 && !File.Exists(file); i++) Thread.Sleep(50);
            Thread.Sleep(200);
            string xml = File.ReadAllText(file);
            Assert.DoesNotContain("Language", xml);

            var reloaded = new PageGeneral(settings);
            reloaded.ReloadSync();
            Assert.Equal(70, reloaded.Volume.Value);
            Assert.Equal(1, (int)reloaded.Extra.Value["a"]);
            Assert.True(reloaded.WasExplicitlySet(reloaded.Volume));
            Assert.False(reloaded.WasExplicitlySet(reloaded.Language));

            Assert.Throws<Exception>(() => reloaded.SetValue(reloaded.Volume, null, eSetFlags.NullValueTypeThrowException));
            reloaded.SetValue(reloaded.Volume, "x", eSetFlags.TypeMismatchResolveDefault);
            Assert.Equal(50, reloaded.Volume.Value);

            // With every value back at its default, a save still replaces the old file.
            reloaded.Extra.Value = null;
            reloaded.SaveAsync();
            for (int i = 0; i < 100 && File.ReadAllText(file).Contains("Volume"); i++) Thread.Sleep(50);
            Thread.Sleep(200);
            var reset = new PageGeneral(settings);
            reset.ReloadSync();
            Assert.Equal(50, reset.Volume.Value);
            Assert.Null(reset.Extra.Value);
            Assert.False(reset.WasExplicitlySet(reset.Volume));
        }

        [Fact]
        public void ASettingsPageSavedSynchronouslyIsInItsFileWhenTheSaveReturns()
        {
            var settings = new AppSettingsBase(NewFolder());
            var page = new PageGeneral(settings);
            page.Volume.Value = 70;
            page.SaveSync();

            Assert.Contains("70", File.ReadAllText(settings.GetPageFilename(page)));
        }

        [Fact]
        public void TheCacheDownloadsOnceServesTheFileAndDropsABadChecksum()
        {
            var cache = new DownloadableCache(NewFolder(), CacheFlags.None) { OnResultThread = action => action() };
            var ready = new List<string>();
            var errors = new List<string>();
            var bothReady = new CountdownEvent(2);
            var failed = new ManualResetEvent(false);
            cache.CacheFileReady += (id, path, state) => { lock (ready) ready.Add(File.ReadAllText(path) + ":" + state); bothReady.Signal(); };
            cache.CacheFileError += (id, ex, state) => { lock (errors) errors.Add(id); failed.Set(); };
            int writes = 0;
            CacheWriteFileDelegate write = (id, file, state) => { Interlocked.Increment(ref writes); Thread.Sleep(200); File.WriteAllText(file, "data"); };

            Assert.False(cache.GetFile("img/a.png", Md5("data"), out string path, "s1", write));
            Assert.False(cache.GetFile("img/a.png", Md5("data"), out path, "s2", write));
            Assert.True(bothReady.Wait(5000));
            Assert.Equal(new[] { "data:s1", "data:s2" }, ready.OrderBy(r => r));
            Assert.Equal(1, writes);

            Assert.True(cache.GetFile("img/a.png", Md5("data"), out path, null, write));
            Assert.Equal("data", File.ReadAllText(path));

            Assert.False(cache.GetFile("b.png", Md5("other"), out path, null, write));
            Assert.True(failed.WaitOne(5000));
            Assert.Equal(new[] { "b.png" }, errors);
            Assert.False(cache.FileExists("b.png", out _, true));
        }
    }
}
