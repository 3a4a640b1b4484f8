using System.IO;
using IxneVia.Client.Core.ODKv2.Utils;
using Xunit;

namespace IxneVia.Tests.Core.ODKv2
{
    // An app's file paths stay inside the folder the app may use.
    public class ExtensionPathsTests
    {
        [Fact]
        public void PathsOutsideTheRoot_AreRefused_InsideOnesPass()
        {
            var paths = new ExtensionPaths("app", "App");
            string root = Path.Combine(Path.GetTempPath(), "ext-root");

            Assert.False(paths.HandleInvalidPath<global::ODKv2API.JSFunctionBaseResult>(root, "logs/today.txt", null));
            Assert.False(paths.HandleInvalidPath<global::ODKv2API.JSFunctionBaseResult>(root, ".", null));
            Assert.True(paths.HandleInvalidPath<global::ODKv2API.JSFunctionBaseResult>(root, "../other/file.txt", null));
            // A sibling folder whose name starts with the root's is outside it.
            Assert.True(paths.HandleInvalidPath<global::ODKv2API.JSFunctionBaseResult>(root, "../ext-root-other/file.txt", null));
            Assert.False(paths.HandleInvalidPath<global::ODKv2API.JSFunctionBaseResult>(root, "", null));
        }
    }
}
