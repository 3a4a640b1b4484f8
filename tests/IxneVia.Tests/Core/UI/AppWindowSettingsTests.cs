using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.BL;
using IxneVia.Client.Core.Windows;
using Xunit;

namespace IxneVia.Tests.Core.UI
{
    /// <summary>An app window's stored properties go to the app's settings under the app's UID and the window's name.</summary>
    public class AppWindowSettingsTests
    {
        public AppWindowSettingsTests()
        {
            Assert.True(LoginSession.Instance.Initialize());
        }

        [Fact]
        public void AnAppWindowsPropertiesAreStoredUnderItsAppAndName()
        {
            WindowSettingsHelper.SaveWindowToSettings(new WindowsPropertiesSettings { WindowId = "Window_Extension_windowapp_chat" });

            WindowsPropertiesSettings stored = LoginSession.Instance.NewSettingManager.Extensions.GetExtensionWindowProperties("windowapp", "chat");
            Assert.Equal("Window_Extension_windowapp_chat", stored.WindowId);
        }

        [Fact]
        public void AGivenUidWinsAndAWindowOfNoAppIsNotStored()
        {
            WindowSettingsHelper.SaveWindowToSettings(new WindowsPropertiesSettings { WindowId = "Window_Extension_windowother", UID = "windowowner" });
            Assert.NotNull(LoginSession.Instance.NewSettingManager.Extensions.GetExtensionWindowProperties("windowowner", string.Empty));
            Assert.Null(LoginSession.Instance.NewSettingManager.Extensions.GetExtensionWindowProperties("windowother", string.Empty));

            WindowSettingsHelper.SaveWindowToSettings(new WindowsPropertiesSettings { WindowId = "WindowTaskManager" });
            Assert.Null(LoginSession.Instance.NewSettingManager.Extensions.GetExtensionWindowsProperties("WindowTaskManager"));
        }
    }
}
