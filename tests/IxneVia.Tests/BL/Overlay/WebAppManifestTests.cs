using System;
using System.Linq;
using System.Runtime.Serialization;
using IxneVia.Client.BL.ODKAdapters;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests.BL.Overlay
{
    /// <summary>The web-app settings of an app's manifest and what is built from them.</summary>
    public class WebAppManifestTests
    {
        private static WebAppSettings parse(string i_Json)
        {
            var settings = JsonConvert.DeserializeObject<WebAppSettings>(i_Json);
            settings.ParseData(new StreamingContext(), "app");
            return settings;
        }

        [Fact]
        public void IsolatedOrigins_OfTheAppAndItsWindowsAddUp_AndAnOriginThatIsNoUriIsSkipped()
        {
            var settings = parse("{\"enable_top_isolation\":true,\"isolated_origins\":\"https://a.example/,no-uri\"," +
                                 "\"windows\":{\"main\":{\"file\":\"main.html\",\"isolated_origins\":\"https://b.example/\"}}}");

            Assert.True(settings.IsolationPolicy.Enabled);
            Assert.False(settings.IsolationPolicy.IsolateAllOrigins);
            Assert.Equal(new[] { "https://a.example/", "https://b.example/" },
                settings.IsolationPolicy.ISolateDomains.Select(u => u.AbsoluteUri).OrderBy(u => u));
            Assert.Equal("main", settings.Windows["main"].Name);
            Assert.True(settings.AutoRelaunchOnCrash);
        }

        [Fact]
        public void AllOrigins_AreIsolatedByTheWildcard()
        {
            Assert.True(parse("{\"isolated_origins\":\"*.*\"}").IsolationPolicy.IsolateAllOrigins);
        }

        [Fact]
        public void GameEventsProvider_IsAHiddenBackgroundPageOfItsStartPage_AndNeedsItsRequiredFields()
        {
            var provider = JsonConvert.DeserializeObject<GameEventsProviderSettings>(
                "{\"start_page\":\"index.html\",\"start_window\":\"other\",\"supported_games\":[5426],\"auto_launch\":true}");

            Assert.Equal("index.html", provider.StartWindow);
            var window = Assert.Single(provider.Windows);
            Assert.Equal("index.html", window.Key);
            Assert.True(window.Value.IsBackgroundPage);
            Assert.False(window.Value.ShowInTaskBar);
            Assert.True(provider.EnableProviderAppInit);
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<GameEventsProviderSettings>(
                "{\"start_page\":\"index.html\",\"supported_games\":[5426]}"));
        }
    }
}
