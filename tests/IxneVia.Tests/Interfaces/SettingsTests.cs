using System.Linq;
using IxneVia.BL.Interfaces.Settings;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests.Interfaces
{
    // Hotkey settings as an app sends them (JSON read the way IxneVia.Client.BL's settings JsonHelper reads
    // them), each binding validated and its errors gathered under the category's stored key.
    public class SettingsTests
    {
        [Fact]
        public void EachBindingIsValidatedAndTheErrorsGathered()
        {
            var settings = JsonConvert.DeserializeObject<HotkeySettings>(
                "{ hotkeys: {" +
                " Ok: { name: 'Ok', virtualKeycode: 5, modifierKeys: 2 }," +        // Ctrl+XButton1
                " Win: { name: 'Win', virtualKeycode: 5, modifierKeys: 8 }," +
                " Half: { name: 'Half', virtualKeycode: 5 }," +
                " Middle: { name: 'Middle', virtualKeycode: 4, modifierKeys: 0 } } }");

            Assert.Equal("hotkeys", settings.Key);
            Assert.False(settings.Validate());
            Assert.Equal(new[]
            {
                "Invalid modifier(s) received",
                "modifiers and virtualKeyCode must be provided together",
                "Mouse middle button must have modifiers",
            }, settings.Errors);

            var ok = settings.Hotkeys["Ok"];
            Assert.Empty(ok.Errors);
            ok.SetPrettyName();
            Assert.Equal("Ctrl+XButton1", ok.PrettyName);
        }

        [Fact]
        public void MissingHotkeysAndBindingOrigins()
        {
            var empty = JsonConvert.DeserializeObject<HotkeySettings>("{}");
            Assert.False(empty.Validate());
            Assert.StartsWith("Must set the hotkeys property", empty.Errors.Single());

            var a = new Hotkey { Name = "Capture", ExtensionUID = "app" };
            var b = new Hotkey { Name = "Capture", ExtensionUID = "app" };
            a.SetUnassigned();
            b.SetUnassigned();
            // Unassigned bindings never match, yet two unassigned hotkeys of one origin are equal.
            Assert.False(a.BindingEqual(b));
            Assert.True(a.Equals(b));
            Assert.False(a.IsBuiltin);
        }

        [Fact]
        public void LanguageAndSoundSettingsKeepToTheirRanges()
        {
            var language = JsonConvert.DeserializeObject<LanguageSettings>("{ clientLanguage: 'zh-tw' }");
            Assert.Equal("language", language.Key);
            Assert.True(language.Validate());
            language = JsonConvert.DeserializeObject<LanguageSettings>("{ clientLanguage: 'xx' }");
            Assert.False(language.Validate());
            Assert.Equal("Language is not supported.", language.Errors.Single());

            Assert.True(JsonConvert.DeserializeObject<SoundsSettings>("{ volume: 100 }").Validate());
            Assert.False(JsonConvert.DeserializeObject<SoundsSettings>("{ volume: 101 }").Validate());
        }
    }
}
