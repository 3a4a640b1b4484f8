using IxneVia.Client.BL.ODKAdapters;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests.BL.Overlay
{
    public class ManifestHotkeyTests
    {
        [Fact]
        public void ManifestHotkey_ReadsItsFieldsAndLeavesMissingOnesAtTheirDefaults()
        {
            var hotkey = JsonConvert.DeserializeObject<HotKeysSettings>(
                "{\"title\":\"Show\",\"action-type\":\"toggle\",\"passthrough\":true,\"game_ids\":[5426]}");
            var bare = JsonConvert.DeserializeObject<HotKeysSettings>("{\"title\":\"Hide\"}");

            Assert.Equal(eHotKeyActionType.toggle, hotkey.ActionType);
            Assert.True(hotkey.IsPassthrough);
            Assert.Equal(new[] { 5426 }, hotkey.GameIDs);
            Assert.Null(bare.DefaultHotkeyPrettyName);
            Assert.Equal(eHotKeyActionType.Unknown, bare.ActionType);
        }

        [Fact]
        public void ManifestHotkey_WithoutTitle_IsRefused()
        {
            Assert.Throws<JsonSerializationException>(() =>
                JsonConvert.DeserializeObject<HotKeysSettings>("{\"action-type\":\"toggle\"}"));
        }
    }
}
