/*
 * Ordered list of stored match keys with the oldest first, plus a lazily parsed view of the same
 * entries as Match objects. Once the parsed view exists, Push and Pop update it in step, so both
 * lists stay index-aligned.
 */
using Newtonsoft.Json;
using IxneVia.Client.Core.HardwareMonitor.DB;
using System.Collections.Generic;

namespace IxneVia.Client.Core.HardwareMonitor.Structures
{
    public class Matches
    {
        public Matches()
        {
            MatchListKeys = new List<string>();
        }

        [JsonProperty("match_list")]
        public List<string> MatchListKeys { get; set; }

        public void Pop()
        {
            // Removes the oldest entry; on an empty list, RemoveAt throws
            // ArgumentOutOfRangeException.
            MatchListKeys.RemoveAt(0);
            if (_parsedMatchList != null)
                _parsedMatchList.RemoveAt(0);
        }

        internal void Push(string matchKey)
        {
            MatchListKeys.Add(matchKey);
            if (_parsedMatchList != null)
                _parsedMatchList.Add(new Match(matchKey));
        }

        private List<Match> _parsedMatchList;
        public List<Match> GetMatchesList()
        {
            if(_parsedMatchList == null)
            {
                _parsedMatchList = new List<Match>();
                MatchListKeys.ForEach(x=> {
                    _parsedMatchList.Add(new Match(x));
                });
            }
            return _parsedMatchList;
        }

        public class Match
        {
            internal Match(string nameSpaceKey)
            {
                var parts = nameSpaceKey.Split('.');
                // A three-part key such as "performance.5.abc" skips the prefix, while a two-part
                // key such as "5.abc" is read from the start. If the game part does not parse,
                // TryParse leaves GameId at 0.
                var offset = (parts.Length == 3) ? 1 : 0;
                var i = 0;
                int.TryParse(parts[offset++], out i);
                GameId = i;
                MatchId = parts[offset];

            }
            public int GameId { get; private set; }

            public string MatchId { get; private set; }

            public string NamespaceKey { get { return Keys.GetMatchDBKey(GameId, MatchId); } }
        }
    }
}
