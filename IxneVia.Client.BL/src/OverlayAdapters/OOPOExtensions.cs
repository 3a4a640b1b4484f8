using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using System;
using System.Collections.Generic;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public sealed class IOOPCrashData
    {
        [JsonProperty("exit_code")]
        public int ExitCode { get; private set; }

        [JsonProperty("oop_type")]
        public string OOPType { get; private set; }

        [JsonProperty("type")]
        public int Type { get; private set; }

        [JsonProperty("counter")]
        public int Counter { get; private set; }

        [JsonProperty("game_pid")]
        public int GamePID { get; private set; }

        [JsonProperty("oop_pid")]
        public int OOPPID { get; private set; }
    }

    public sealed class OOPOverlayTrackingHelper : OverlayServiceEventHandler
    {
        private const String kClassOOPO = "OOPO";
        private const String kOOPOProcessCrash = "oopo_crash";

        public static EventHandler<IOOPCrashData> OOPCrashEvent;

        public enum OOPORejectReason
        {
            FullScreenOptimizationDisabled = 0x0001
        }

        public override String ClassName
        {
            get { return kClassOOPO; }
        }

        public static void OOPORequested(GameInfo gameInfo)
        {
            SendAnalytics(eIxneviaAnalytics.OOPORequested, gameInfo,
                new Dictionary<string, string>
                {
                    {"classId", gameInfo.ID.ToString()}
                });
        }

        public static void OOPORejected(GameInfo gameInfo, OOPORejectReason reason)
        {
            SendAnalytics(eIxneviaAnalytics.OOPORejected, gameInfo,
                new Dictionary<string, string>
                {
                    { "reason", ((int)reason).ToString() }
                });
        }

        public static void OOPOStartError(GameInfo gameInfo, UInt32 exitCode)
        {
            SendAnalytics(eIxneviaAnalytics.OOPOStartError, gameInfo,
                new Dictionary<string, string>
                {
                    { "code", exitCode.ToString() }
                });
        }

        public static void OOPOGameCrash(GameInfo gameInfo, UInt32 exitCode)
        {
            SendAnalytics(eIxneviaAnalytics.OOPOGameCrashError, gameInfo,
                new Dictionary<string, string>
                {
                    { "code", exitCode.ToString() }
                });
        }

        public static void OOPORecoverd(GameInfo gameInfo, int oopoCrashCount)
        {
            SendAnalytics(eIxneviaAnalytics.OOPORecovered, gameInfo,
                new Dictionary<string, string>
                {
                    { "crash_count", oopoCrashCount.ToString() }
                });
        }

        private static void SendAnalytics(eIxneviaAnalytics analyticType, GameInfo gameInfo,
            IDictionary<string, string> extra = null)
        {
            if (gameInfo == null) return;

            try
            {
                LoginSession.Instance.IxneviaService?.SendAnalyticsCounterAsync(
                    analyticType, gameInfo.NativeID, extra);
            }
            catch
            {
                
            }
        }

        public override void HandleEvent(string eventName, JObject eventObject)
        {
            if(!eventName.Equals(kOOPOProcessCrash, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            HandleOOPOCrashEvent(eventObject);
            InvokeOOPCrashEvent(eventObject);
        }

        private void HandleOOPOCrashEvent(JObject eventObject)
        {
            try
            {
                var args = eventObject[JsonCommandHelper.kFieldArguments];
                var oopType = args["oop_type"];

                if (oopType?.ToString() != "oopo")
                    return;

                var exitCode = (int) args["exit_code"];
                var counter = (int) args["counter"];
                var gameInfo = LoginSession.Instance?.GamesManager?.GetCurrentlyPlayedGame();

                SendAnalytics(eIxneviaAnalytics.OOPOCrashEvent, gameInfo,
                    new Dictionary<string, string>
                    {
                        { "code", exitCode.ToString() },
                        { "count", counter.ToString()}
                    });
            }
            catch
            {
#if DEBUG
                throw;
#endif
            }
        }

        private void InvokeOOPCrashEvent(JObject eventObject)
        {
            try
            {
                IOOPCrashData args;
                try
                {
                    args = eventObject[JsonCommandHelper.kFieldArguments]?.ToObject<IOOPCrashData>();
                }
                catch (Exception)
                {
                    return;
                }

                if (args != null)
                {
                    OOPCrashEvent?.Invoke(this, args);
                }
            }
            catch
            {
            }
        }
    }
}
