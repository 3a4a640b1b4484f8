using System;
using System.Collections.Generic;
using System.IO;
using IxneVia.Client.BL.Framework.Leveldb;
using IxneVia.Client.Core.HardwareMonitor.DB;
using IxneVia.Client.Core.HardwareMonitor.Stats;
using IxneVia.Client.Core.HardwareMonitor.Structures;
using Xunit;

namespace IxneVia.Tests.Core.Managers
{
    // The performance monitor's averages over the last matches kept in its database.
    public class MatchStatsTests
    {
        [Fact]
        public void Averages_CoverTheLastMatchesOnly_AndSkipMissingSamples()
        {
            string folder = Path.Combine(Path.GetTempPath(), "hwm-" + Guid.NewGuid().ToString("N"));
            var db = new Storage("matches", folder);
            string first = Keys.GetMatchDBKey(5426, "m1");
            string second = Keys.GetMatchDBKey(5426, "m2");
            db.Put(first, new MatchInfo { FPS = { Data = new List<int> { 60, 30, -1 } }, Ping = { Data = new List<int> { 20, -1, 40 } } });
            db.Put(second, new MatchInfo { FPS = { Data = new List<int> { 200 } }, Ping = { Data = new List<int> { 100 } } });
            var matches = new Matches { MatchListKeys = new List<string> { first, second } };

            MatchListAVGResult lastOne = Utils.CalcAVG(db, matches.GetMatchesList(), 1);
            Assert.Equal(45, lastOne.Fps.AVG);
            Assert.Equal(30, lastOne.Ping.AVG);

            MatchListAVGResult both = Utils.CalcAVG(db, matches.GetMatchesList(), 2);
            Assert.Equal(96, both.Fps.AVG);
            Assert.Equal(3, both.Ping.Count);
        }
    }
}
