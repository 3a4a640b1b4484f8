using System.Collections.Generic;
using IxneVia.Client.Core.Capture.Replays.Highlights;
using IxneVia.Client.Core.Capture.Replays.Highlights.Configuration;
using IxneVia.Client.Core.Capture.Replays.Highlights.GameEventsHandlers;
using IxneVia.Client.Core.ODKv2.Games.Events.EventsBus;
using Newtonsoft.Json;
using ODKv2API;
using Xunit;

namespace IxneVia.Tests.Core.ODKv2
{
    public class HighlightsTests
    {
        private const string kGameConfig = @"{
            ""timing"": { ""past"": 10, ""future"": 5 },
            ""events"": {
                ""kill"": { ""data"": { ""1"": { ""name"": ""single_kill"" }, ""5"": { ""name"": ""penta"", ""timing"": { ""past"": 30, ""future"": 10 } } } },
                ""death"": { ""is_shadow"": true, ""trigger_match_end"": true },
                ""victory"": { ""feature"": ""match"", ""name"": ""won"", ""event_data"": ""true"", ""trigger_match_end"": true },
                ""baron"": { ""info"": { ""feature"": ""objectives"", ""category"": ""game_info"", ""key"": ""baron"", ""value"": ""taken"" } }
            }
        }";

        private sealed class Recorder : IGameEventsHandlerDelegate
        {
            public readonly List<string> Calls = new List<string>();
            public readonly List<HighlightTriggeredData> Highlights = new List<HighlightTriggeredData>();
            public GameConfig HighlightData { get; set; }
            public bool HasMatchData { get; set; } = true;
            public bool IsActive { get; set; } = true;
            public void OnMatchStarted(string value) { Calls.Add("start:" + value); HasMatchData = true; }
            public void OnMatchEnded(string value = "") { Calls.Add("end"); HasMatchData = false; }
            public void OnGameHighlight(HighlightTriggeredData data) => Highlights.Add(data);
        }

        private static Recorder NewRecorder(string i_Config = kGameConfig)
        {
            var config = JsonConvert.DeserializeObject<GameConfig>(i_Config);
            config.ParseData();
            return new Recorder { HighlightData = config };
        }

        [Fact]
        public void GameEvent_WithDataEntry_TriggersHighlightWithThatEntrysTiming()
        {
            var recorder = NewRecorder();
            var handler = new DefaultHandler();

            handler.OnEvent(new GameEventsMetaData("kill", "kill", "5"), recorder);
            handler.OnEvent(new GameEventsMetaData("kill", "kill", "1"), recorder);
            handler.OnEvent(new GameEventsMetaData("kill", "kill", "3"), recorder);

            Assert.Equal(2, recorder.Highlights.Count);
            Assert.Equal("penta", recorder.Highlights[0].Data);
            Assert.Equal(30, recorder.Highlights[0].RecordingTiming.Past);
            Assert.Equal("single_kill", recorder.Highlights[1].Data);
            Assert.Equal(10, recorder.Highlights[1].RecordingTiming.Past);
            Assert.Equal("kill", recorder.Highlights[1].FeatureName);
        }

        [Fact]
        public void ShadowEvent_RecordsNothingButEndsTheMatch()
        {
            var recorder = NewRecorder();

            new DefaultHandler().OnEvent(new GameEventsMetaData("death", "death"), recorder);

            Assert.Empty(recorder.Highlights);
            Assert.Equal(new[] { "end" }, recorder.Calls);
        }

        [Fact]
        public void EventData_MustMatchExactly_ElseOnlyTheMatchEnds()
        {
            var recorder = NewRecorder();
            var handler = new DefaultHandler();

            handler.OnEvent(new GameEventsMetaData("match", "won", "false"), recorder);
            Assert.Empty(recorder.Highlights);
            Assert.Equal(new[] { "end" }, recorder.Calls);

            handler.OnEvent(new GameEventsMetaData("match", "won", "true"), recorder);
            Assert.Single(recorder.Highlights);
            Assert.Equal("victory", recorder.Highlights[0].FeatureName);
        }

        [Fact]
        public void InactiveCapture_IgnoresHighlights_ButFollowsTheMatch()
        {
            var recorder = NewRecorder();
            recorder.IsActive = false;
            var handler = new DefaultHandler();

            handler.OnEvent(new GameEventsMetaData("kill", "kill", "5"), recorder);
            handler.OnEvent(new GameEventsMetaData("match", "matchEnd"), recorder);
            handler.OnInfo(new OdkV2GameEventsInfo { feature = "match_info", category = "match_info", key = "pseudo_match_id", value = "m-1" }, recorder);

            Assert.Empty(recorder.Highlights);
            Assert.Equal(new[] { "end", "start:m-1" }, recorder.Calls);
        }

        [Fact]
        public void InfoUpdate_MatchingAllFourFields_TriggersHighlight()
        {
            var recorder = NewRecorder();
            var handler = new DefaultHandler();

            handler.OnInfo(new OdkV2GameEventsInfo { feature = "objectives", category = "game_info", key = "baron", value = "contested" }, recorder);
            handler.OnInfo(new OdkV2GameEventsInfo { feature = "objectives", category = "game_info", key = "baron", value = "taken" }, recorder);

            Assert.Single(recorder.Highlights);
            Assert.Equal("baron", recorder.Highlights[0].FeatureName);
        }

        [Fact]
        public void MatchEnd_WhileAMatchRuns_EndsIt_InLolAndInNativeGames()
        {
            var lol = NewRecorder();
            new LOLHandler().OnInfo(new OdkV2GameEventsInfo { feature = "match_info", category = "match_info", key = "pseudo_match_id", value = "" }, lol);
            Assert.Equal(new[] { "end" }, lol.Calls);

            var native = NewRecorder(@"{ ""is_native"": true, ""match_start"": ""round_start"", ""match_end"": ""round_end"", ""events"": { } }");
            native.HasMatchData = false;
            var handler = new NativeGemeEventsHandler();
            handler.OnEvent(new GameEventsMetaData("round_start", "round_start"), native);
            handler.OnEvent(new GameEventsMetaData("round_end", "round_end"), native);
            Assert.Equal(2, native.Calls.Count);
            Assert.StartsWith("start:", native.Calls[0]);
            Assert.Equal("end", native.Calls[1]);
            Assert.False(native.HasMatchData);
        }

        [Fact]
        public void LolKill_LabelWithoutItsOwnTiming_IsRecordedWithTheKillTiming()
        {
            var recorder = NewRecorder();

            new LOLHandler().OnEvent(new GameEventsMetaData("kill", "kill", @"{ ""label"": ""1"" }"), recorder);

            Assert.Single(recorder.Highlights);
            Assert.Equal("1", recorder.Highlights[0].Data);
            Assert.Equal(10, recorder.Highlights[0].RecordingTiming.Past);
        }

        private sealed class BusConsumer : IGameEventsConsumer, IGameEventsProducer
        {
            public readonly List<string> Calls = new List<string>();
            public bool LeavesOnFirstCall { get; set; }
            public string UniqueId => "bus-test";
            private void Got(string call)
            {
                Calls.Add(call);
                if (LeavesOnFirstCall)
                    GameEventsBus.Instance.Unregister(this);
            }
            public void OnEvent(int game_id, GameEventsMetaData data) => Got("event:" + data.Name);
            public void OnInfo(int game_id, OdkV2GameEventsInfo metaData) => Got("info:" + metaData.key);
            public void OnNativeEvent(int game_id, string name, string data) => Got("native:" + name);
            public void OnNativeInfo(int game_id, OdkV2GameEventsInfo metaData) => Got("nativeinfo:" + metaData.key);
        }

        [Fact]
        public void Bus_ConsumerLeavingInsideItsHandler_OtherConsumersStillGetEachEvent()
        {
            var leaver = new BusConsumer { LeavesOnFirstCall = true };
            var stayer = new BusConsumer();
            var producer = new BusConsumer();
            var info = new OdkV2GameEventsInfo { feature = "match_info", category = "match_info", key = "pseudo_match_id", value = "m-1" };
            try
            {
                GameEventsBus.Instance.Register(leaver);
                GameEventsBus.Instance.Register(stayer);
                GameEventsBus.Instance.TriggerEvent(producer, 5426, new GameEventsMetaData("kill", "kill", "1"));

                GameEventsBus.Instance.Register(leaver);
                GameEventsBus.Instance.UpdateInfo(producer, 5426, info);

                GameEventsBus.Instance.Register(leaver);
                GameEventsBus.Instance.TriggerNativeEvent(5426, "kill", "1");

                Assert.Equal(new[] { "event:kill", "info:pseudo_match_id", "native:kill" }, leaver.Calls);
                Assert.Equal(leaver.Calls, stayer.Calls);
            }
            finally
            {
                GameEventsBus.Instance.Unregister(leaver);
                GameEventsBus.Instance.Unregister(stayer);
            }
        }
    }
}
