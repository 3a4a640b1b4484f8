using System.Collections.Generic;
using Newtonsoft.Json;

namespace ODKv2API
{
    /// <summary>What apps are told of a running game.</summary>
    public interface IGameInfo
    {
    }

    /// <summary>The overlay's side of a running game, as apps are told.</summary>
    public interface IOverlayGameInfo
    {
    }

    /// <summary>Why the info of a running game changed.</summary>
    public enum GameInfoChangeReason
    {
        ValidExecute,
        Terminated,
        exited,
    }

    /// <summary>A change of a running game's info and its reasons.</summary>
    public interface IGameInfoChangeData
    {
        IGameInfo gameInfo { get; }

        GameInfoChangeReason[] reason { get; }
    }

    public class GameInfoResult : JSFunctionBaseResult
    {
        public IGameInfo gameInfo { get; set; }
    }

    public class AllGameInfosResult : JSFunctionBaseResult
    {
        public IGameInfo[] gameInfos { get; set; }
    }

    public class RequestedGameEventOptions
    {
        /// <summary>The game class to ask about; unset means the running game.</summary>
        public int? gameId { get; set; }
    }

    public class HasRequestedGameEventsResult : JSFunctionBaseResult
    {
        [JsonProperty("hasConsumers")]
        public bool HasConsumers { get; set; }

        /// <summary>The apps that consume the game's events: app id to display name.</summary>
        [JsonProperty("consumers", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> Consumers { get; set; }
    }
}

namespace ODKv2API
{
    /// <summary>What apps are told of a running game launcher.</summary>
    public interface ILauncherInfo
    {
    }
}
