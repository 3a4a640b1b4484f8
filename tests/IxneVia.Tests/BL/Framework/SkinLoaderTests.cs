using System;
using System.IO;
using System.Linq;
using IxneVia.BL.Interfaces.Service.Store;
using IxneVia.Client.BL.Skins;
using IxneVia.Client.BL.Skins.Framework;
using Xunit;

namespace IxneVia.Tests.BL.Framework
{
    /// <summary>
    /// A skin app's files loaded into the skin the client applies: the components the store
    /// says the app has, the values of its definitions file, its sounds.
    /// </summary>
    public class SkinLoaderTests : IDisposable
    {
        private readonly string m_Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ixnevia-skin-" + Guid.NewGuid().ToString("N"))).FullName;

        private static SkinDescription Description()
        {
            return new SkinDescription
            {
                DefinitionsRelativePath = "skin.json",
                SkinElementComponents = new SkinElementComponentsDictionary
                {
                    { SkinComponentsEnum.Colors, new SkinElementDescriptionList { new SkinElementDescription("Colors",
                        new StringSkinPropertyDescription { Name = "Accent", ParamPathInDefinitionsFile = "colors.accent" },
                        new StringSkinPropertyDescription { Name = "Border", ParamPathInDefinitionsFile = "colors.border" }) } },
                    { SkinComponentsEnum.Dock, new SkinElementDescriptionList { new SkinElementDescription("Dock",
                        new StringSkinPropertyDescription { Name = "Title", ParamPathInDefinitionsFile = "dock.title" }) } },
                    { SkinComponentsEnum.Sounds, new SkinElementDescriptionList { new SkinElementDescription("General",
                        new Mp3SoundEffectSkinPropertyDescription { Name = "SkinLoadedSound", FilePath = Path.Combine("Sounds", "Loaded.mp3") }) } },
                }
            };
        }

        private Skin Load(string i_Definitions)
        {
            File.WriteAllText(Path.Combine(m_Folder, "skin.json"), i_Definitions);
            var parameters = new IxneviaSkinParameters("skin-app", m_Folder, new SkinComponents { HasSounds = true, HasColors = true });
            return SkinLoader.LoadSkin(parameters, Description());
        }

        [Fact]
        public void TheAppsComponentsAreLoadedInComponentOrder_WithItsValuesAndSounds()
        {
            Directory.CreateDirectory(Path.Combine(m_Folder, "Sounds"));
            File.WriteAllBytes(Path.Combine(m_Folder, "Sounds", "Loaded.mp3"), new byte[] { 1 });
            File.WriteAllBytes(Path.Combine(m_Folder, "Sounds", "Loaded_1.mp3"), new byte[] { 2 });

            Skin skin = Load("{\"colors\":{\"accent\":\"#102030\"},\"dock\":{\"title\":\"Mine\"}}");

            Assert.Equal(new[] { "General", "Colors" }, skin.SkinElements.Select(e => e.Name));
            var sound = (Mp3SoundEffectSkinProperty)skin.SkinElements[0].SkinProperties.Single();
            Assert.Equal(new byte[] { 1 }, sound.MainMp3SoundBytes);
            Assert.Equal(new byte[] { 2 }, sound.AlternativeMp3SoundBytes.Single());
            var colors = skin.SkinElements[1].SkinProperties.Cast<StringSkinProperty>().ToArray();
            Assert.Equal("#102030", colors[0].StringValue);
            Assert.True(colors[0].IsProvided);
            Assert.False(colors[1].IsProvided);
        }

        [Fact]
        public void ADefinitionsFileThatDoesNotParse_ProvidesNoValue()
        {
            Skin skin = Load("{\"colors\":");

            Assert.All(skin.SkinElements.Single(e => e.Name == "Colors").SkinProperties, p => Assert.False(p.IsProvided));
        }

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }
    }
}
