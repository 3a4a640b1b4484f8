using System;
using IxneVia.BL.Interfaces.Games;

namespace IxneVia.Client.BL.Achievements.Rules
{
    /// <summary>
    /// One condition of an achievement (a giveaway's rule). Its progress is saved with the app's
    /// storage (GetData) and read back from it (LoadData); the achievements manager hands it the
    /// games played, and it raises Changed whenever its progress moves.
    /// </summary>
    public abstract class AchievementRuleBase : IDisposable
    {
        /// <summary>The rule's key in the achievement.</summary>
        public string Name { get; internal set; }

        public bool IsFulfilled { get; protected set; }

        /// <summary>Raised when the progress moved (and so may have fulfilled the rule).</summary>
        public event EventHandler Changed;

        /// <summary>Takes the progress saved earlier; null (none saved) starts from nothing.</summary>
        public abstract void LoadData(object i_Data);

        /// <summary>The progress to save.</summary>
        public abstract object GetData();

        internal virtual void OnGameStarted(GameInfo i_Game)
        {
        }

        internal virtual void OnGameTerminated(GameInfo i_Game, TimeSpan i_PlayTime)
        {
        }

        protected void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Dispose()
        {
            Changed = null;
        }
    }
}
