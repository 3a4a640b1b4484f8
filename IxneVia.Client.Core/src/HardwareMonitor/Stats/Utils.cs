/*
 * Averages the stored FPS and ping samples over the first matches of a list. Each match's
 * MatchInfo is read from the LevelDB storage by its namespace key.
 */
using IxneVia.Client.BL.Framework.Leveldb;
using IxneVia.Client.Core.HardwareMonitor.Structures;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.Core.HardwareMonitor.Stats
{
    public class MatchListAVGResult
    {
        public MatchListAVGResult()
        {
            Fps = new StatInfo();
            Ping = new StatInfo();
        }
        public StatInfo Fps { get; set; }
        public StatInfo Ping { get; set; }
    }

    public class StatInfo
    {
        /// <summary>
        /// Integer division truncates the result, and an empty counter reports 0 instead of
        /// dividing by zero.
        /// </summary>
        public int AVG { get { return Count == 0 ? 0 : Total / Count; } }
        public int Total { get; set; }
        public int Count { get; set; }
    }

    public static class Utils
    {
        public static MatchListAVGResult CalcAVG(Storage dataBase, IEnumerable<Matches.Match> matchList,int count)
        {
            var result = new MatchListAVGResult();
            if (matchList == null)
                return result;
            // Only the first count matches are read, and a null list returns counters that are all
            // zero.
            foreach (var match in matchList.Take(count))
            {
                var info = dataBase.Get<MatchInfo>(match.NamespaceKey);
                // Negative samples are skipped: FPS data [60, -1, 58] adds 118 to Total and 2 to
                // Count, which gives an AVG of 59.
                foreach(var p in info.FPS.Data.Where(f => f>=0))
                {
                    result.Fps.Total += p;
                    result.Fps.Count++;
                }

                foreach (var p in info.Ping.Data.Where(f => f>=0))
                {
                    result.Ping.Total += p;
                    result.Ping.Count++;
                }
            }
            return result;
        }
    }
}
