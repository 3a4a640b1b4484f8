/*
 * Records per-game usage of skins and sound and reports it as one tracking event when the game
 * ends. TCUsageData keeps start timestamps from the session's timing manager for the game, the
 * visible skin and enabled sound. Each timer is closed by adding its elapsed whole seconds to a
 * running total, then clearing it to null. The expected order is StartGame, then any mix of
 * SwitchSkin, SwitchSkinVisibleState and SetSoundsEnabled, then EndGame, which closes open timers
 * and sends the totals only when some skin gathered time. TCSkin describes a selectable skin, and
 * the three EventArgs classes carry a flag or game info for state-change events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.BL.MusicPlayerControllerAdapters;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;

namespace IxneVia.Client.BL.Managers
{
    public class TCSkin
    {
        #region Properties

        public string Name { get; set; }
        public ImageSource PreviewImagePath { get; set; }
        public ImageSource PreviewThumbnailPath { get; set; }
        public bool IsDefault { get; set; }
        public string SkinPath { get; set; }

        #endregion Properties
    }

    public class TCUsageData
    {
        public int TotalPlayTimeInSec { get; set; }
        /// <summary>
        /// Whole seconds each skin was visible, keyed by skin name; a key is created at 0 the first
        /// time that skin's timer closes.
        /// </summary>
        public IDictionary<string, int> SkinsUseage { get; set; }
        public int TotalSoundEnabledTimeInSec { get; set; }
        public int GameId { get; set; }
        public string GameResolution { get; set; }

        /// <summary>
        /// A null start token means that timer is not running; the null and non-null checks below
        /// keep each timer from being started twice or closed twice.
        /// </summary>
        private TimingToken GameStart { get; set; }
        private TimingToken SkinUsageStart { get; set; }
        private TimingToken SoundUsageStart { get; set; }
        private bool IsSoundEnabled { get; set; }
        private string CurrentSkinName { get; set; }

        public TCUsageData()
        {
            SkinsUseage = new Dictionary<string, int>();
        }

        /// <summary>
        /// Opening starts the skin timer and, when sound is already on, the sound timer too, so
        /// sound time counted here overlaps visible time. Closing adds the elapsed whole seconds to
        /// the current skin and closes any running sound timer: shown at 10.0 s and hidden at 24.7
        /// s adds 14, since the cast truncates. A repeated call with the same state does nothing.
        /// </summary>
        public void SwitchSkinVisibleState(bool i_IsVisible)
        {
            if (SkinUsageStart == null && i_IsVisible)
            {
                SkinUsageStart = LoginSession.Instance.TimingManager.CurrentTime;
                if (IsSoundEnabled)
                {
                    SoundUsageStart = LoginSession.Instance.TimingManager.CurrentTime;
                }
            }
            else if (SkinUsageStart != null && !i_IsVisible)
            {
                TimeSpan curSkinUsage = LoginSession.Instance.TimingManager.CurrentTime - SkinUsageStart;
                if (!SkinsUseage.ContainsKey(CurrentSkinName))
                {
                    SkinsUseage[CurrentSkinName] = 0;
                }
                SkinsUseage[CurrentSkinName] = SkinsUseage[CurrentSkinName] + (int)curSkinUsage.TotalSeconds;
                SkinUsageStart = null;

                if (SoundUsageStart != null)
                {
                    TimeSpan curSoundTime = LoginSession.Instance.TimingManager.CurrentTime - SoundUsageStart;
                    TotalSoundEnabledTimeInSec += (int)curSoundTime.TotalSeconds;
                    SoundUsageStart = null;
                }
            }
        }

        /// <summary>
        /// While the skin is visible, the old skin is credited up to now and the timer restarts for
        /// the new one, so no time moves across the switch. While hidden, only the name changes and
        /// nothing is counted. Passing the current name does nothing.
        /// </summary>
        public void SwitchSkin(string i_SkinName)
        {
            if (CurrentSkinName != i_SkinName)
            {
                if (SkinUsageStart != null)
                {
                    TimeSpan timeSwitch = LoginSession.Instance.TimingManager.CurrentTime - SkinUsageStart;
                    if (!SkinsUseage.ContainsKey(CurrentSkinName))
                    {
                        SkinsUseage[CurrentSkinName] = 0;
                    }
                    SkinsUseage[CurrentSkinName] = SkinsUseage[CurrentSkinName] + (int)timeSwitch.TotalSeconds;
                    SkinUsageStart = LoginSession.Instance.TimingManager.CurrentTime;
                    CurrentSkinName = i_SkinName;
                }
                else
                {
                    CurrentSkinName = i_SkinName;
                }
            }
        }

        /// <summary>
        /// Turning off closes a running sound timer, and turning on starts one if none runs, even
        /// while the skin is hidden. The flag is stored either way so a later visible switch knows
        /// whether to restart sound timing.
        /// </summary>
        public void SetSoundsEnabled(bool i_IsEnabled)
        {
            if (i_IsEnabled == false && SoundUsageStart != null)
            {
                TimeSpan curSoundTime = LoginSession.Instance.TimingManager.CurrentTime - SoundUsageStart;
                TotalSoundEnabledTimeInSec += (int)curSoundTime.TotalSeconds;
                SoundUsageStart = null;
            }
            else if (i_IsEnabled == true && SoundUsageStart == null)
            {
                SoundUsageStart = LoginSession.Instance.TimingManager.CurrentTime;
            }

            IsSoundEnabled = i_IsEnabled;
        }

        public void StartGame(int i_GameClassId)
        {
            GameId = i_GameClassId;
            GameStart = LoginSession.Instance.TimingManager.CurrentTime;
        }

        /// <summary>
        /// True only when at least one skin has a positive total, so a game where skins were never
        /// shown, or shown under a second each, sends nothing.
        /// </summary>
        public bool ShouldSend()
        {
            if (SkinsUseage.Count > 0)
            {
                if (SkinsUseage.Sum(x => x.Value) > 0)
                {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Timers are closed first so time up to this moment is in the totals before the payload is
        /// built; play time is measured from the StartGame timestamp.
        /// </summary>
        public void EndGame()
        {
            SwitchSkinVisibleState(false);
            SetSoundsEnabled(false);
            TotalPlayTimeInSec = (int)(LoginSession.Instance.TimingManager.CurrentTime - GameStart).TotalSeconds;
            if (ShouldSend())
            {
                LoginSession.Instance.IxneviaTracking.TrackEvent(eIxneviaTracking.TimCounter, getUsageObject());
            }
        }

        /// <summary>
        /// Fixed fields plus one entry per skin, named after the skin with a "_UsageTime" suffix;
        /// for example a skin "Dark" with 42 s becomes "Dark_UsageTime": 42.
        /// </summary>
        private JObject getUsageObject()
        {
            JObject usageObj = new JObject();
            usageObj["TotalPlayTimeInSec"] = TotalPlayTimeInSec;
            usageObj["TotalSoundEnabledTimeInSec"] = TotalSoundEnabledTimeInSec;
            usageObj["GameId"] = GameId;
            usageObj["GameResolution"] = GameResolution;
            foreach (var kv in SkinsUseage)
            {
                usageObj[kv.Key + "_UsageTime"] = kv.Value;
            }
            return usageObj;
        }
    }

    public class TCTrialTimerStateEventArgs : EventArgs
    {
        public bool ShowTrialTimer { get; set; }
    }

    public class TCGuidanceStateEventArgs : EventArgs
    {
        public bool ShowGuidace { get; set; }
    }

    public class TCSkinChangeEventArgs : EventArgs
    {
        public GameInfo GameInfo { get; set; }
    }
}
