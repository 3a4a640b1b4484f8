/*
 * Deserialized form of the gradar.json remote file, holding string lists and a minimum score.
 * Json.NET can fill the private setters because each property carries JsonProperty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxneVia.Client.Core.RemoteConfiguration
{
    public sealed class GamesRadarConfig
    {
        private HashSet<string> _launcherSet = null;

        [JsonProperty("launchers")]
        public string[] Launchers { get; private set; }
        [JsonIgnore]
        public HashSet<string> LauncherSet
        {
            get
            {
                // The set is built from Launchers on first read and reused afterwards, with the
                // default case-sensitive string comparison.
                if (_launcherSet != null)
                {
                    return _launcherSet;
                }

                _launcherSet = new HashSet<string>(Launchers);
                return _launcherSet;
            }
        }
        [JsonProperty("engines")]
        public string[] Engines { get; private set; }
        [JsonProperty("blackList")]
        public string[] BlackList { get; private set; }
        [JsonProperty("cheatengines")]
        public string[] CheatEngines { get; private set; }
        /// <summary>
        /// When min_score is absent from the JSON, Populate writes the DefaultValue of 2 into the
        /// property.
        /// </summary>
        [JsonProperty("min_score", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(2)]
        public int MinimumScore { get; private set; }
    }
}
