/*
 * Plain JSON models for recorded hardware-monitor match data. MatchInfo holds one match's
 * identity, timing, FPS and ping series, event entries and per-process hardware data, and
 * MatchSummary holds compact averaged values. The short JSON names are fixed by the JsonProperty
 * attributes, so renaming a C# property leaves the stored format unchanged.
 */
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.HardwareMonitor.DB;
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;


namespace IxneVia.Client.Core.HardwareMonitor.Structures
{
    public class EventCounter
    {
        [JsonProperty("n")]
        public string Name { get; set; }

        [JsonProperty("d")]
        public string Data { get; set; }
    }

    public class MatchInfo
    {
        /// <summary>
        /// The series and the event list start non-null, so code can append to them without null
        /// checks.
        /// </summary>
        public MatchInfo()
        {
            FPS = new GraphCounter();
            Ping = new GraphCounter();
            Events = new List<EventCounter>();
        }
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("index")]
        public uint Index { get; set; }

        [JsonProperty("muid")]
        public string MUID { get; set; }

        [JsonProperty("game_id")]
        public int GameId { get; set; }

        [JsonProperty("session")]
        public string Session { get; set; }

        [JsonProperty("start_time")]
        public long StartTime { get; set; }

        [JsonProperty("end_time")]
        public long EndTime { get; set; }

        [JsonProperty("session_start_time")]
        public long SessionStartTime { get; set; }

        [JsonProperty("fps")]
        public GraphCounter FPS { get; set; }

        [JsonProperty("ping")]
        public GraphCounter Ping { get; set; }

        [JsonProperty("event")]
        public List<EventCounter> Events { get; set; }

        /// <summary>
        /// Uploader clears this before serializing a match for upload and restores it afterward.
        /// </summary>
        [JsonProperty("process_monitor")]
        public ProcessesData ProcessesMonitor { get; set; }

        /// <summary>
        /// Gives the unprefixed form "5.abc", unlike Key below, which gives "performance.5.abc" for
        /// the same game 5 and id abc.
        /// </summary>
        public string GetMatchID()
        {
            return string.Format("{0}.{1}", GameId, ID);
        }

        public string Key => Keys.GetMatchDBKey(GameId, ID);
    }

    public class MatchSummary
    {
        [JsonProperty("fps")]
        public int FPSAvg { get; set; }

        [JsonProperty("ping")]
        public int PingAvg { get; set; }
        
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("start_time")]
        public long StartTime { get; set; }
    }
}
