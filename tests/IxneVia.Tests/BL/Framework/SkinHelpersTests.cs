using System;
using System.IO;
using System.Linq;
using IxneVia.Client.BL.Skins.Framework;
using Xunit;

namespace IxneVia.Tests.BL.Framework
{
    public class SkinHelpersTests : IDisposable
    {
        private readonly string m_Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ixnevia-skin-" + Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void AlternativeSoundsAreTheNumberedFilesOfTheSameNameAndExtension()
        {
            File.WriteAllBytes(Path.Combine(m_Folder, "Click_1.mp3"), new byte[] { 1 });
            File.WriteAllBytes(Path.Combine(m_Folder, "Click2.mp3"), new byte[] { 2 });
            File.WriteAllBytes(Path.Combine(m_Folder, "Click_x.mp3"), new byte[] { 9 });
            File.WriteAllBytes(Path.Combine(m_Folder, "Click_3.wav"), new byte[] { 9 });
            File.WriteAllBytes(Path.Combine(m_Folder, "Click.mp3"), new byte[] { 9 });

            var sounds = SkinHelpers.LoadAlternativeMp3SoundBytes("Click.mp3", m_Folder).Select(b => b.Single()).OrderBy(b => b).ToArray();

            Assert.Equal(new byte[] { 1, 2 }, sounds);
            Assert.Empty(SkinHelpers.LoadAlternativeMp3SoundBytes("Click.mp3", Path.Combine(m_Folder, "missing")));
        }

        [Fact]
        public void TheExtensionIsCutAtTheLastDotOnly()
        {
            Assert.Equal("a.b", SkinHelpers.GetFileNameWithoutExtensionFaster("a.b.mp3"));
            Assert.Equal("name", SkinHelpers.GetFileNameWithoutExtensionFaster("name"));
            Assert.Null(SkinHelpers.GetFileNameWithoutExtensionFaster(null));
        }

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }
    }
}
