/*
 * Builds the dot-separated database keys under which hardware-monitor match data is stored. Every
 * key starts with the performance prefix, and the nested Key type joins further parts after it.
 * The implicit string conversion lets the helper methods return a Key where a string is declared.
 */
using System.Text;

namespace IxneVia.Client.Core.HardwareMonitor.DB
{
    public static class Keys
    {
        public static readonly Key kMatches = new Key("mathch_list");
        public static readonly Key kMatcheIndexing = new Key("mathches_index");
        public class Key
        {
            private readonly string _keyNameSpace;
            /// <summary>
            /// Each part is appended as its text after a dot, so new Key("mathch_list") gives
            /// "performance.mathch_list".
            /// </summary>
            internal Key(params object[] keyNameSpaces)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(kPerformanceNameSpace);
                foreach (var nameSpace in keyNameSpaces)
                {
                    builder.Append(".");
                    builder.Append(nameSpace);
                }
                _keyNameSpace = builder.ToString();
            }

            private Key(Key baseKey, params object[] keyNameSpaces)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(baseKey.ToString());
                foreach (var nameSpace in keyNameSpaces)
                {
                    builder.Append(".");
                    builder.Append(nameSpace.ToString());
                }
                _keyNameSpace = builder.ToString();
            }

            public static implicit operator string(Key key)
            {
                return key.ToString();
            }

            public override string ToString()
            {
                return _keyNameSpace;
            }
        }

        public const string kPerformanceNameSpace = "performance";

        public const string kDisableMonitor = kPerformanceNameSpace + ".disable_monitor";

        private const string kMatchSummeryInfoPrefix = "summery";
        /// <summary>
        /// GetMatchDBKey(5, "abc") gives "performance.5.abc"; Matches.Match parses this three-part
        /// form back into a game id and a match id.
        /// </summary>
        public static string GetMatchDBKey(int game_id, string match_id)
        {
            return new Key(game_id.ToString(), match_id);
        }

        /// <summary>
        /// For game 5 and index 3 this yields "performance.summery.5.3".
        /// </summary>
        public static string GetMatchSummarizeInfoKey(int game_id, uint match_index)
        {
            return new Key(kMatchSummeryInfoPrefix,game_id.ToString(), match_index.ToString());
        }

        public static string MatchIdToIndexKey(int game_id, string match_id)
        {
            // Adds an "index" segment at the end, giving "performance.5.abc.index".
            return new Key(game_id.ToString(), match_id, "index");
        }
    }
}
