using System.Linq;
using System.Windows.Input;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.Settings;
using IxneVia.Client.BL;
using IxneVia.Kernel32;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>A game's settings and hotkeys in the session's games settings (kept in the local database).</summary>
    public class GameHotkeysTests
    {
        private const string k_App = "t009.hotkeys.app";
        private const int k_ClassId = 987654;

        private static Hotkey key(string i_Name, VirtualKeyCode i_Key) =>
            new Hotkey { Name = i_Name, ExtensionUID = k_App, ModifierKeys = ModifierKeys.Control | ModifierKeys.Alt, VirtualKeyCode = i_Key };

        [Fact]
        public void GameHotkey_IsKeptPerGame_AndABindingTakenElsewhereIsRefusedOrLeftUnassigned()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var settings = LoginSession.Instance.GamesManager.Settings;
            var game = new GameInfo { ID = k_ClassId * 10, GameTitle = "Quest", Type = eProcessType.GameProcess, InjectionDecision = eGamelistInjectionDecision.Injectable };
            // The game list, which the client fetches from the server.
            LoginSession.Instance.GamesManager.SetGameList(new[] { game });
            // The database outlives the run: what an earlier run stored goes first.
            settings.RemoveGame(k_ClassId);
            settings.DeleteExtensionsHotkeys(settings.GetAllSettings().Hotkeys.Where(k => k.ExtensionUID == k_App).Select(k => k.Name).ToList(), k_App);

            Assert.NotNull(settings.UndetectedGame(game));
            Assert.True(settings.SetFPSEnabled(k_ClassId, true));
            Assert.Null(settings.SetGlobalHotkey(key("capture", VirtualKeyCode.VK_F11)).Error);
            Assert.True(settings.SetGameHotkey(k_ClassId, key("chat", VirtualKeyCode.VK_F12)).Success);

            GameSettings stored = settings.GetGame(k_ClassId);
            Assert.False(stored.fpsSettings.Disabled);
            Assert.Equal("chat", stored.Hotkeys.Single().Name);

            // A global hotkey on the game's binding; the game's hotkey moved onto the global one's.
            Assert.Equal("Hotkey taken in Quest", settings.SetGlobalHotkey(key("record", VirtualKeyCode.VK_F12)).Error);
            Assert.False(settings.SetGameHotkey(k_ClassId, key("chat", VirtualKeyCode.VK_F11)).Success);
            // A new game hotkey on a taken binding is kept, unassigned.
            Assert.True(settings.SetGameHotkey(k_ClassId, key("map", VirtualKeyCode.VK_F11)).Success);
            Assert.True(settings.GetGame(k_ClassId).Hotkeys.Single(k => k.Name == "map").IsUnassigned);
        }

        [Fact]
        public void WhileAGameIsPlayed_ItsOwnCopyOfAHotkeyIsFound_AndAnotherGamesCopyIsNot()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var settings = LoginSession.Instance.GamesManager.Settings;
            var withCopy = new GameInfo { ID = (k_ClassId + 1) * 10, GameTitle = "Quest Two", Type = eProcessType.GameProcess, InjectionDecision = eGamelistInjectionDecision.Injectable };
            var withoutCopy = new GameInfo { ID = (k_ClassId + 2) * 10, GameTitle = "Quest Three", Type = eProcessType.GameProcess, InjectionDecision = eGamelistInjectionDecision.Injectable };
            // The game list, which the client fetches from the server.
            LoginSession.Instance.GamesManager.SetGameList(new[] { withCopy, withoutCopy });
            // The database outlives the run: what an earlier run stored goes first.
            settings.RemoveGame(k_ClassId + 1);
            settings.DeleteExtensionsHotkey("zoom", k_App);
            try
            {
                Assert.Null(settings.SetGlobalHotkey(key("zoom", VirtualKeyCode.VK_F8)).Error);
                Assert.NotNull(settings.UndetectedGame(withCopy));
                Assert.True(settings.SetGameHotkey(k_ClassId + 1, key("zoom", VirtualKeyCode.VK_F7)).Success);

                foreach (var game in new[] { withoutCopy, withCopy })
                {
                    LoginSession.Instance.GamesManager.OnGameStarted(game);
                    try
                    {
                        Assert.Equal(game == withCopy ? VirtualKeyCode.VK_F7 : VirtualKeyCode.VK_F8, settings.Hotkeys.FindHotkey("zoom", k_App).VirtualKeyCode);
                    }
                    finally
                    {
                        LoginSession.Instance.GamesManager.OnGameTerminated(game);
                    }
                }
            }
            finally
            {
                settings.RemoveGame(k_ClassId + 1);
                settings.DeleteExtensionsHotkey("zoom", k_App);
            }
        }
    }
}
