/*
 * Loads the highlight configuration from JSON, trying the remote configuration file
 * highlights.json first and then an optional fallback path, and returns null when neither yields
 * one. The private constructor deserializes a map from an integer key to GameConfig and then has
 * each game build its lookup tables through ParseData.
 */
using Ixnevia.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace IxneVia.Client.Core.Capture.Replays.Highlights.Configuration
{
    /// <summary>
    /// Represents the configration of the highlights (stream turbo, musicvideos)
    /// </summary>
    public sealed class Configuration
    {
        public static Configuration LoadConfigration(string alternative_path = "")
        {
            try
            {
                // Any exception here, including malformed JSON in an existing file, is only
                // logged, so loading moves on to the fallback path.
                var configPath = RemoteConfiguration.RemoteConfiguration.GetConfigurationFile("highlights.json", false);
                if (System.IO.File.Exists(configPath))
                {
                    return new Configuration(System.IO.File.ReadAllText(configPath));
                }

                HighlightsLogger.Instance.Warn("highlights configuration file doesn't exists");
            }
            catch (Exception ex)
            {
                HighlightsLogger.Instance.Warn("fail loading highlights configuration file", ex);
            }

            // With no fallback path, a missing or unreadable remote file yields null.
            if (string.IsNullOrEmpty(alternative_path))
            {
                return null;
            }

            try
            {
                // Failures on the fallback path are swallowed silently and also end in null.
                return new Configuration(System.IO.File.ReadAllText(alternative_path));
            }
            catch
            {
            }

            return null;
        }

        private Configuration(string json)
        {
            // JSON of null deserializes to a null Games, and the constructor then returns early.
            Games = JsonConvert.DeserializeObject<Dictionary<int, GameConfig>>(json);

            if (Games == null)
            {
                return;
            }

            // A game whose ParseData throws is logged but kept in Games, and its lookup tables may
            // be empty or partly filled.
            Games.ForEach(x =>
            {
                try
                {
                    x.Value.ParseData();
                }
                catch (Exception ex)
                {
                    HighlightsLogger.Instance.Error("Fail to parse game: " + x.Key, ex);
                }
            });
        }

        public Dictionary<int, GameConfig> Games { get; private set; }
    }
}
