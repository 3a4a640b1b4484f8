using IxneVia.Client.BL.Achievements;

namespace IxneVia.Client.BL
{
    /// <summary>The apps' achievements (giveaways), which follow the games played.</summary>
    public partial class LoginSession
    {
        public IAchievementsManager AchievementsManager { get; private set; }

        partial void CreateAchievementsManager()
        {
            AchievementsManager = new AchievementsManager(GamesManager);
            AchievementsManager.Init();
        }
    }
}
