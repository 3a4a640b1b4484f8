/*
 * Describes one installed game for serialization: ID, name, genres, total play time in seconds,
 * the last-played time converted through DateTimeIsoConverter, and whether the logged-in user
 * plays it now.
 */
using System;
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.Enums.Converters;

namespace IxneVia.BL.Interfaces.Service
{
    [Serializable]
    public class InstalledGameData
    {
        public int GameId { get; set; }
        public string GameName { get; set; }

        [JsonConverter(typeof(DateTimeIsoConverter))]
        public DateTime LastPlayed { get; set; }

        public bool IsCurrentlyPlayedByLoggedInUser { get; set; }

        public long TotalTimeInSeconds { get; set; }

        public string GameGenres { get; set; }
        #region overrides
        public override string ToString()
        {
            // For example, game 42 named Chess prints as 42 - Chess.
            return string.Format("{0} - {1}", GameId, GameName);
        }
        #endregion overrides
    }
}
