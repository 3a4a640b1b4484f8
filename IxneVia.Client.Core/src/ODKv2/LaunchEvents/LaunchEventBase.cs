/*
 * Abstract base for launch-event sources that report game events to listeners. Subclasses
 * implement Init, which returns a LaunchEventBase so a call can be chained, and may override the
 * two feature flags. They raise events through the protected helpers, which skip the invoke when
 * nothing is subscribed. Dispose clears the subscribers of TrackedGameTeminated only.
 */
using System;
using IxneVia.BL.Interfaces.Games;

namespace IxneVia.Client.Core.ODKv2.LaunchEvents
{
    public abstract class LaunchEventBase : IDisposable
    {
        #region public Methods

        public abstract LaunchEventBase Init(bool isNewInstallation = false);
        
        public virtual void Dispose()
        {
            this.TrackedGameTeminated = null;
        }

        public virtual void InvokeOnRunningLaunchers()
        {
        }

        #endregion //public Methods

        #region public properties
        
        public virtual bool IncludeTracking => false;
        public virtual bool IncludeUnsupportedGames => false;

        #endregion

        #region Protected Methods
        protected void InovkeTrackedGameTeminated(GameInfo gameInfo)
        {
            this.TrackedGameTeminated?.Invoke(this, gameInfo);
        }

        protected void InovkeTrackedUnsupportedGameExecuted(GameInfo gameInfo)
        {
            // A game whose injection decision is Tracked is not reported as unsupported, so
            // TrackedonUnsupportedExecuted is raised only for other decisions.
            if (gameInfo.InjectionDecision == eGamelistInjectionDecision.Tracked)
                return;

            this.TrackedonUnsupportedExecuted?.Invoke(this, gameInfo);
        }
	    #endregion

        #region events

        public event EventHandler<GameInfo> TrackedGameTeminated;
        public event EventHandler<GameInfo> TrackedonUnsupportedExecuted;
        #endregion //events

    }
}
