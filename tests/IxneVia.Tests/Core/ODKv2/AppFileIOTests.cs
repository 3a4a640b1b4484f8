using System;
using System.IO;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Tests.Cef;
using Ixnevia.Extensions;
using Xunit;

namespace IxneVia.Tests.Core.ODKv2
{
    /// <summary>Records the result an API gives a page's callback.</summary>
    internal class RecordedCallback<T> : global::ODKv2API.JSFunctionDescriptor<T> where T : global::ODKv2API.JSFunctionBaseResult
    {
        public RecordedCallback() : base(1) { }
        public T Result { get; private set; }
        public override void Invoke(T result) => Result = result;
    }

    // An app's file API makes and lists folders in its own space only.
    public class AppFileIOTests
    {
        [Fact]
        public void AnAppMakesAndListsFoldersInItsVideos_ButNotOutsideThem()
        {
            string folder = Path.Combine(Path.GetTempPath(), "io-" + Guid.NewGuid().ToString("N"));
            string previous = SettingsBL.StaticGeneral.Folders_VideoCapturesFolder.Value;
            SettingsBL.StaticGeneral.Folders_VideoCapturesFolder.Value = folder;
            try
            {
                var app = new ExtensionData { UID = "io" + Guid.NewGuid().ToString("N"), Type = ExtensionType.App, BasicMetadata = new ExtensionBasicMetadata { Name = "IO App", Version = new Version(1, 0) } };
                var io = new IxneviaExtensionsIO(new TestView().WebBrowser, new ExtensionSkinApp(null, app), null);

                var made = new RecordedCallback<global::ODKv2API.JSFunctionBaseResult>();
                io.createDirectory(global::ODKv2API.StorageSpace.Videos, Path.Combine("clips", "day1"), made);
                Assert.True(made.Result.Success);
                Assert.True(Directory.Exists(Path.Combine(folder, "IO App", "clips", "day1")));

                var listed = new RecordedCallback<global::ODKv2API.DirResult>();
                io.dir(global::ODKv2API.StorageSpace.Videos, "clips", listed);
                Assert.Equal(new[] { Path.Combine("clips", "day1") }, listed.Result.Directories);

                var escaped = new RecordedCallback<global::ODKv2API.JSFunctionBaseResult>();
                io.createDirectory(global::ODKv2API.StorageSpace.Videos, Path.Combine("..", "escape"), escaped);
                Assert.False(escaped.Result.Success);
                Assert.False(Directory.Exists(Path.Combine(folder, "escape")));
            }
            finally
            {
                SettingsBL.StaticGeneral.Folders_VideoCapturesFolder.Value = previous;
            }
        }
    }
}
