using System;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.Service.Store;
using IxneVia.Client.BL;
using IxneVia.Client.Core.ODKv2.Store;
using IxneVia.Tests.Cef;
using Xunit;

namespace IxneVia.Tests.Store
{
    /// <summary>J93: the store page asks the games API which game the user plays now.</summary>
    [Collection("CefRuntime")]
    public class StoreGamesApiTests
    {
        private class Callback : ODKv2API.JSFunctionDescriptor
        {
            public object Result;

            public Callback() : base(2) { }

            public override void Invoke(params object[] i_Args)
            {
                Result = i_Args[0];
            }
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
    }
}
