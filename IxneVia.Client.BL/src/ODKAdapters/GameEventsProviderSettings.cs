/*
 * Holds settings for a game-events provider app. The window layout is not read from JSON but built
 * from the required start_page. Windows and StartWindow are get-only overrides, so the start page
 * serves as the start window, the only window key and that window's file.
 */
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IxneVia.Client.BL.ODKAdapters
{
    public class GameEventsProviderSettings : WebAppSettings
    {
        /// <summary>
        /// Provider init stays on unless the JSON sets enable_provider_app_init to false.
        /// Newtonsoft overwrites this value only when the key is present.
        /// </summary>
        public GameEventsProviderSettings()
        {
            EnableProviderAppInit = true;
        }
        [JsonProperty("windows")]
        public override Dictionary<string, ExtensionWindowData> Windows
        {
            // Builds a new dictionary on every get, so changes made to the returned map or its
            // window entry are not kept between calls. The single entry is a zero-size, muted,
            // transparent, click-through background window keyed by StartPage.
            get
            {
                return new Dictionary<string, ExtensionWindowData>()
                {
                    { StartPage, new ExtensionWindowData()
                    {
                        File = StartPage,
                        CanResize = false,
                        DesktopOnly = true,
                        DisableAnimations = true,
                        GrabKeyboardFocus = false,
                        GrabFocusOnDesktop = false,
                        IgnoreKeyboardEvents = true,
                        BlockTopWindowNavigation = true,
                        PopupBlocker = true,
                        IsClickthrough = true,
                        IsTransparent = true,
                        ShowInTaskBar = false,
                        IsBackgroundPage = true,
                        BackgroundOptimization = true,
                        IsMuted = true,
                        Size = new OwSize(0,0)
                        }
                    }
                };
            }
        }

        [JsonProperty("start_window")]
        public override string StartWindow
        {
            get
            {
                return StartPage;
            }
        }

        [JsonProperty("start_page", Required = Required.Always)]
        public string StartPage { get; set; }

        [JsonProperty("supported_games", Required = Required.Always)]
        public List<int> SupportedGames { get; set; }

        [JsonProperty("enable_provider_app_init")]
        public bool EnableProviderAppInit { get; set; }

        [JsonProperty("auto_launch", Required = Required.Always)]
        public bool AutoLaunch { get; set; }
    }
}
