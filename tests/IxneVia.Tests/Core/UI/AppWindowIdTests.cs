using IxneVia.Client.Core.Windows;
using Xunit;

namespace IxneVia.Tests.Core.UI
{
    public class AppWindowIdTests
    {
        [Fact]
        public void AnAppWindowIdGivesTheAppsUidAndTheWindowsName()
        {
            // The window settings of an app are stored under these two (WindowSettingsHelper).
            Assert.Equal("abc", WindowUtils.GetUIDFromWindowID("Window_Extension_abc_my_win"));
            Assert.Equal("my_win", WindowUtils.ConvertWindowIdToWindowName("Window_Extension_abc_my_win"));

            // The app's main window has no name of its own.
            Assert.Equal("abc", WindowUtils.GetUIDFromWindowID("Window_Extension_abc"));
            Assert.Equal(string.Empty, WindowUtils.ConvertWindowIdToWindowName("Window_Extension_abc"));
        }

        [Fact]
        public void AnotherWindowsIdHasNoApp()
        {
            Assert.Null(WindowUtils.GetUIDFromWindowID("WindowTaskManager"));
            Assert.Null(WindowUtils.GetUIDFromWindowID("Window_Extension_"));
            Assert.Null(WindowUtils.GetUIDFromWindowID(null));
            Assert.Equal(string.Empty, WindowUtils.ConvertWindowIdToWindowName("WindowTaskManager"));
        }
    }
}
