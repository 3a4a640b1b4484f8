/*
 * Backs the "tracked" object of the ODKv2 API. It turns launch-event and running-game tracker
 * notifications into JavaScript events and answers queries for running games. The constructor
 * subscribes to every launch event of the web app, and Dispose detaches the same handlers. Events
 * are sent only after a listener for that name has been added: OnEventListenerAdded flips a
 * one-way flag per event, and for onGameLaunched it also hooks RunningGameInfoTracker.
 */
using System;
using System.Collections.Generic;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using Util = IxneVia.Client.CommonUtils;
using Ixnevia.ODK.Common;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.Core.Windows;
using Ixnevia.Cef;
using IxneVia.Client.Core.ODKv2.Games;
using IxneVia.Client.Core.ODKv2.LaunchEvents;
using System.Linq;
using ODKv2API;
using IxneVia.Client.Core.ODKv2;

namespace IxneVia.Client.Core.ODKv2
{
	public class IxneviaTrackedGames : ODKv2APILocalHelper, IIxneviaTrackedGames
	{		
		public event EventHandler onTerminated = (object a, EventArgs b) => { };

		/// <summary>
		/// Set to true by OnEventListenerAdded when the first JavaScript listener for the matching
		/// event is added; nothing here resets them.
		/// </summary>
		private bool _notifyGameTermniated = false;
		private bool _notifyAnyGameExecuted = false;
		private readonly bool _trackUnspportedGames;

		/// <summary>
		/// Stays null until a JavaScript "onGameLaunched" listener is added; its non-null value
		/// then serves as the "tracker hooked" flag.
		/// </summary>
		public event EventHandler onGameLaunched;
		public event EventHandler onUnsupportedExecuted = (object a, EventArgs b) => { };

		public IxneviaTrackedGames(IWebBrowser browserView, ExtensionWebApp webApp, ODKv2APILocalHelper parent, string propertyName)
			: base(browserView, webApp, parent, propertyName)
		{
			webApp?.LaunchEvents?.ForEach((x) =>
			{
				x.TrackedGameTeminated += TrackedGameTeminated;
			});

			webApp?.LaunchEvents?.ForEach((x) =>
			{
				x.TrackedonUnsupportedExecuted += TrackedonUnsupportedExecuted;
			});

			// Fixed at construction; it decides whether getRunningGameInfo reports the unsupported
			// running game at all.
			_trackUnspportedGames = webApp?.HasTarckedLaunchEvents(true) ?? false;
        }

		protected override string Name => "tracked";

		/// <summary>
		/// Builds the payload with Create and no overlay model or ResolutionManager, so sizes are 0
		/// and focus is false in what JavaScript receives.
		/// </summary>
		internal void InvokeTrackedGameTerminated(GameInfo gameInfo)
		{
			if(!_notifyGameTermniated)
			{
				return;
			}

			this.InvokeEvent("onTerminated", new { gameInfo = IxneviaGameInfo.Create(gameInfo) });
		}

        /// <summary>
        /// Used for terminations reported by RunningGameInfoTracker, whose data is already an
        /// IGameInfo; the same listener flag gates it.
        /// </summary>
        private void InvokeTrackedGameTerminated(IGameInfo gameInfo)
        {
            if (!_notifyGameTermniated)
            {
                return;
            }


            this.InvokeEvent("onTerminated", new { gameInfo = gameInfo });
        }
        /// <summary>
        /// The event is sent only while an "onUnsupportedExecuted" listener exists; with a null
        /// gameInfo, Create returns null and the event carries a null gameInfo.
        /// </summary>
        internal void InvokeTrackedGameExecuted(GameInfo gameInfo)
		{
			if(!_notifyAnyGameExecuted && gameInfo == null && onGameLaunched == null)
			{
				return;
			}

			var ixneviaGameInfo = IxneviaGameInfo.Create(gameInfo);

            if (_notifyAnyGameExecuted)
			{
                this.InvokeEvent("onUnsupportedExecuted", new { gameInfo = ixneviaGameInfo });
 			}
		}

        /// <summary>
        /// Null data is dropped; otherwise the event is sent only once a JavaScript listener has
        /// set onGameLaunched.
        /// </summary>
        internal void InvokeAnyGameExecuted(IGameInfo gameInfo)
        {
            if (gameInfo == null)
            {
                return;
            }

            if (onGameLaunched != null)
            {
                this.InvokeEvent("onGameLaunched", new { gameInfo = gameInfo });
            }

        }

        /// <summary>
        /// Each check turns its switch on once, so RegisterAnyGames runs only for the first
        /// onGameLaunched listener; the base class still records every listener.
        /// </summary>
        protected override void OnEventListenerAdded(string eventName)
		{
			if (!_notifyGameTermniated && "onTerminated" == eventName)
			{
				_notifyGameTermniated = true;
			}

			if (!_notifyAnyGameExecuted && "onUnsupportedExecuted" == eventName)
			{
				_notifyAnyGameExecuted = true;
			}

			if (onGameLaunched == null && "onGameLaunched" == eventName)
			{
				onGameLaunched = (object a, EventArgs b) => { };
				RegisterAnyGames();
			}

			base.OnEventListenerAdded(eventName);
		}

        public void getRunningGameInfo(JSFunctionDescriptor<GameInfoResult> callback)
        {
            // When unsupported games are not tracked, runningGame is null and Success is false.
            IxneviaGameInfo runningGame = _trackUnspportedGames ? RunningGameInfoTracker.Instance.UnsupportedrunnigGameInfo : null;

            callback?.Invoke(new GameInfoResult() { Success = _trackUnspportedGames || runningGame != null, gameInfo = runningGame});
        }

        public void getAnyRunningGamesInfo(JSFunctionDescriptor<AllGameInfosResult> callback)
        {
            // Copies the tracker's list and appends the main RunningGameInfo when one exists, so
            // the tracker's own collection is not modified.
            var games = new List<IGameInfo>(RunningGameInfoTracker.Instance.AllRunningGameInfos);
            var runningGame = IxneVia.Client.Core.ODKv2.Games.RunningGameInfoTracker.Instance.RunningGameInfo;
            if(runningGame != null)
            {
                games.Add(runningGame);
            }

            callback?.Invoke(new AllGameInfosResult() {Success = true, gameInfos = games?.ToArray() });

        }

        private void TrackedGameTeminated(object sender, GameInfo e)
		{
            InvokeTrackedGameTerminated(e);
		}

		private void TrackedonUnsupportedExecuted(object sender, GameInfo e)
		{
			InvokeTrackedGameExecuted(e);
		}

        /// <summary>
        /// Only ValidExecute and Terminated reasons are forwarded; any other reason is ignored.
        /// </summary>
        private void AnyGameRunningGameInfoChanged(object sender, IxneVia.Client.Core.ODKv2.Games.RunningGameInfoChangedEventArgs args)
		{
			switch (args.Reason)
			{
				case GameInfoChangeReason.ValidExecute:
					{						
						InvokeAnyGameExecuted(args.Data.gameInfo);
						break;
					}
                case GameInfoChangeReason.Terminated:
                    { 
						InvokeTrackedGameTerminated(args.Data.gameInfo);
                        break;
                    }
			}
		}

		private void RegisterAnyGames()
		{
			// Removing before adding keeps a repeated call from subscribing the handler twice.
			RunningGameInfoTracker.Instance.AnyGameRunningInfoChanged -= AnyGameRunningGameInfoChanged;
			RunningGameInfoTracker.Instance.AnyGameRunningInfoChanged += AnyGameRunningGameInfoChanged;
		}

		/// <summary>
		/// Detaches every handler attached in the constructor and RegisterAnyGames before the base
		/// cleanup.
		/// </summary>
		public override void Dispose()
		{
			WebAppExtension?.LaunchEvents?.ForEach((x) =>
			{
				x.TrackedGameTeminated -= TrackedGameTeminated;
			});

			WebAppExtension?.LaunchEvents?.ForEach((x) =>
			{
				x.TrackedonUnsupportedExecuted -= TrackedonUnsupportedExecuted;
			});

			RunningGameInfoTracker.Instance.AnyGameRunningInfoChanged -= AnyGameRunningGameInfoChanged;

			base.Dispose();
		}

		private GamesManager GamesManager => LoginSession.Instance.GamesManager;
	}
}
