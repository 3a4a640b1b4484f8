using System;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.Service;
using IxneVia.Client.BL;
using IxneVia.Client.BL.OverlayAdapters;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>The store app follows the games the session sees played, and keeps a show request until it listens.</summary>
    [Collection("Session games")]
    public class StoreAdapterTests
    {
        [Fact]
        public void APlayedGameEntersTheStoreWithItsClassAndSize_AndItsEndLeavesIt()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var store = LoginSession.Instance.IxneviaStoreAdapter;
            var resolution = LoginSession.Instance.WindowsManagerBL.ResolutionManager;
            var game = new GameInfo { ID = 4242, GameTitle = "Racer" };
            RunningGameData entered = null;
            int left = 0;
            EventHandler<StoreEnterGameEventArgs> onEnter = (s, e) => entered = e.RunningGameData;
            EventHandler onLeave = (s, e) => left++;
            store.OnStoreEnterGame += onEnter;
            store.OnStoreLeaveGame += onLeave;
            try
            {
                resolution.NotifyGameResolutionChanged(new ResolutionChangeEventArgs { GameLogicalWidth = 1280, GameLogicalHeight = 720 });
                LoginSession.Instance.GamesManager.OnGameStarted(game);
                Assert.Equal(0, left);
                LoginSession.Instance.GamesManager.OnGameTerminated(game);
            }
            finally
            {
                store.OnStoreEnterGame -= onEnter;
                store.OnStoreLeaveGame -= onLeave;
                resolution.GameTerminated();
            }

            Assert.Equal(424, entered.id);
            Assert.Equal(1280, entered.width);
            Assert.Equal(720, entered.height);
            Assert.Equal(1, left);
            Assert.Null(IxneVia.Client.BL.IxneviaStoreAdapters.IxneviaStoreAdapter.GetRunningGameData());
        }

        [Fact]
        public void AShowRequestNobodyListensToIsKeptUntilDeleted()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var store = LoginSession.Instance.IxneviaStoreAdapter;
            var request = new ShowStoreEventArgs { Origin = "url", SectionName = "app", CategoryName = "some-app" };

            store.FireShowStoreRequested(request);

            Assert.Same(request, store.GetNavigationParams());
            store.DeleteNavigationParams();
            Assert.Null(store.GetNavigationParams());
        }
    }
}
