using System;
using System.Linq;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ObjectModel;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>The client's hotkeys that its settings hold are stored with the hotkeys once the installed apps are loaded.</summary>
    public class BuiltInHotkeysTests
    {
        [Fact]
        public void ThePushToTalkHotkeyOfTheClientsSettingsIsStored()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var stored = (GamesSettingsManagerHotkeys)LoginSession.Instance.GamesManager.Settings.Hotkeys;
            // The database outlives the run: a PTT stored before goes first, and goes again after.
            Action dropStored = () => stored.SetGlobalHotkeys(stored.GetGlobalHotkeys().Where(k => !k.OriginEqual(null, IxneviaHotKeyFeatureNames.PTT)).ToList());
            dropStored();
            var ptt = new IxneviaHotKey { Name = IxneviaHotKeyFeatureNames.PTT };
            SettingsBL.StaticHotKeys.HotKeys.Value.Add(ptt);
            try
            {
                LoginSession.Instance.ExtensionDataManager.LoadInstalledExtensions();

                Assert.Equal(IxneviaHotKeyFeatureNames.PTT, LoginSession.Instance.KeyBindingManager.GetHotKey("PTT")?.Name);
            }
            finally
            {
                SettingsBL.StaticHotKeys.HotKeys.Value.Remove(ptt);
                dropStored();
            }
        }
    }
}
