using System;
using System.Linq;
using System.Threading;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.Service.Store;
using IxneVia.Client.BL;
using IxneVia.Client.Core.ODKv2.Store;
using IxneVia.Tests.Cef;
using Xunit;

namespace IxneVia.Tests.Store
{
    /// <summary>The store page asks the games API which game the user plays now, and the games settings API for the games' settings.</summary>
    [Collection("CefRuntime")]
    public class StoreGamesApiTests
    {
        private class Callback : ODKv2API.JSFunctionDescriptor
        {
            public object Result;
            public readonly ManualResetEventSlim Invoked = new ManualResetEventSlim();

            public Callback() : base(2) { }

            public override void Invoke(params object[] i_Args)
            {
                Result = i_Args[0];
                Invoked.Set();
            }

            public object Data => Result.GetType().GetProperty("data").GetValue(Result);
        }

        [Fact]
        public void ThePageGetsTheGameBeingPlayedByItsClass()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var api = new IxneviaStoreGamesApi(TestView.Create("ixnevia-extension://store/index.html"), null, null);
            var game = new GameInfo { ID = 9871, GameTitle = "Store Quest", GameGenres = "rpg" };
            var callback = new Callback();

            LoginSession.Instance.GamesManager.OnGameStarted(game);
            try
            {
                api.getCurrentlyPlayedGame(callback);
            }
            finally
            {
                LoginSession.Instance.GamesManager.OnGameTerminated(game);
            }

            var played = (InstalledGameData)callback.Result.GetType().GetProperty("game").GetValue(callback.Result);
            Assert.Equal(987, played.GameId);
            Assert.Equal("Store Quest", played.GameName);
            Assert.True(played.IsCurrentlyPlayedByLoggedInUser);
        }

        [Fact]
        public void ThePageGetsAGamesSettingsWithTheGamesInfo_OneByItsClassAndAll()
        {
            const int classId = 987321;
            Assert.True(LoginSession.Instance.Initialize());
            var games = LoginSession.Instance.GamesManager;
            var game = new GameInfo { ID = classId * 10, GameTitle = "Settings Quest", Type = eProcessType.GameProcess, InjectionDecision = eGamelistInjectionDecision.Injectable };
            games.SetGameList(new[] { game });
            // The database outlives the run: what an earlier run stored goes first.
            games.Settings.RemoveGame(classId);
            Assert.NotNull(games.Settings.UndetectedGame(game));
            var api = new IxneviaStoreGamesSettingsApi(TestView.Create("ixnevia-extension://store/index.html"), null, null);
            var one = new Callback();
            var all = new Callback();
            try
            {
                api.getGame(classId, one);
                api.getAll(all);
                Assert.True(one.Invoked.Wait(10000));
                Assert.True(all.Invoked.Wait(10000));
            }
            finally
            {
                games.Settings.RemoveGame(classId);
            }

            var settings = Assert.IsType<StoreGameSettings>(one.Data);
            Assert.Equal("Settings Quest", settings.Info.Name);
            Assert.Equal(classId, settings.Settings.meta.ClassId);
            var listed = Assert.IsType<StoreGameSettings[]>(all.Data).Single(s => s?.Info.ClassId == classId);
            Assert.Equal("Settings Quest", listed.Info.Name);
        }
    }
}
