/*
 * Builds the overlay-specific block that IxneviaGameInfo nests in overlayInfo, from a GameInfo, an
 * optional OverlayModel and an optional ResolutionManager. Most flags combine out-of-process
 * overlay mode with a per-game setting. The coexisting apps merge two sources: the model's flag
 * enum, and tracked games whose class id appears in a fixed lookup table.
 */
using System;
using Ixnevia.ODK.Common;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.OverlayAdapters;
using Newtonsoft.Json;
using IxneVia.BL.Interfaces;
using System.Linq;
using Core = IxneVia.Client.Core;
using ODKv2API;

namespace IxneVia.Client.Core.ODKv2
{
    public class OverlayGameInfo : IOverlayGameInfo
    {
        public bool oopOverlay { get; private set; }

        public KnownOverlayCoexistenceApps[] coexistingApps { get; private set; }

        public bool inputFailure { get; private set; }

        public bool hadInGameRender { get; private set; }
        /// <summary>
        /// Create never sets this, so it stays null unless assigned elsewhere; Populate makes
        /// Json.NET apply the default when the JSON omits it.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool? isCursorVisible { get; set; }

        public bool exclusiveModeDisabled { get; private set; }
        public bool isFullScreenOptimizationDisabled { get; private set; }
        /// <summary>
        /// Null when Create gets no ResolutionManager, so consumers can tell "unknown" apart from
        /// false.
        /// </summary>
        public bool? isFullscreen { get; private set; }
        public bool isOOPOFullscreenRenderingDisabled { get; private set; }
        public bool overlayRemotelyDisabled { get; set; }
        public string minimumEnabledIxneviaVersion { get; set; }

        /// <summary>
        /// Returns null for a null gameInfo. It reads LoginSession.Instance.OverlayService without
        /// a null check.
        /// </summary>
        public static OverlayGameInfo Create(GameInfo gameInfo, OverlayModel model, ResolutionManager rm = null)
        {
            if(gameInfo == null)
            {
                return null;
            }

            var coexistenceApps = AddCoexistenceApps(model);
            // True only for out-of-process overlay games whose model reports Borderless window
            // mode; false when model is null.
            var exclusiveModeDisabled = gameInfo.RunAsOOPO && model != null && model.WindowMode == eOverlayWindowMode.Borderless;
            var overlayService = LoginSession.Instance.OverlayService;
            var overlayInfo = new OverlayGameInfo
            {
                oopOverlay = gameInfo.RunAsOOPO,
                coexistingApps = coexistenceApps?.ToArray(),
                inputFailure = !string.IsNullOrEmpty(overlayService.OverlayInputHookError),
                hadInGameRender = model?.HadFirstFrame ?? false,
                exclusiveModeDisabled = exclusiveModeDisabled,
                overlayRemotelyDisabled = gameInfo.OverlayRemotelyDisabled,
                minimumEnabledIxneviaVersion = gameInfo.OverlayRemotelyDisabled ? gameInfo?.MinIxneviaVersion : gameInfo.MinIxneviaVersion,
                isFullScreenOptimizationDisabled = gameInfo.RunAsOOPO && gameInfo.isFullScreenOptimizationDisabled,
                isFullscreen = rm?.IsFullscreen,
                isOOPOFullscreenRenderingDisabled = gameInfo.RunAsOOPO && gameInfo.OOPODisableFullscreenRendering
            };

            return overlayInfo;
        }

        /// <summary>
        /// Keys are class ids compared against NativeID of tracked games.
        /// </summary>
        static readonly IReadOnlyDictionary<int, KnownOverlayCoexistenceApps> _gamesAsCoexistingApps = new Dictionary<int, KnownOverlayCoexistenceApps>()
        {
            { 21976 /*_WC3ReforgedClassId*/, KnownOverlayCoexistenceApps.WC3Reforged },
            { 21978 /*_WC3BlizzardLaucherClassId*/, KnownOverlayCoexistenceApps.BlizzardLauncher }
        };

        /// <summary>
        /// Model flags come first, in enum value order; tracked games then add their mapped app
        /// only when it is not already listed. Example: the model reports BlizzardLauncher and a
        /// tracked game has class id 21978, so BlizzardLauncher still appears once.
        /// </summary>
        private static List<KnownOverlayCoexistenceApps> AddCoexistenceApps(OverlayModel model)
        {
            List<KnownOverlayCoexistenceApps> coexistenceApps = new List<KnownOverlayCoexistenceApps>();

            if (model != null)
            {
                coexistenceApps.AddRange(ConverCoexistence(model.CoexistenceOverlays));
            }

            var trackedGames = LoginSession.Instance.IxneviaTracking?.GetTrackGames();

            trackedGames?.Select(game => game.NativeID).ForEach(gameID =>
            {
                if (_gamesAsCoexistingApps.TryGetValue(gameID, out KnownOverlayCoexistenceApps gameCoexistenceApp))
                {
                    //Add running game as a coexisting app
                    if (!coexistenceApps.Contains(gameCoexistenceApp))
                    {
                        coexistenceApps.Add(gameCoexistenceApp);
                    }
                }
            });

            return coexistenceApps;
        }

        /// <summary>
        /// Splits a flag value into its individual members. Example: apps = A|B gives [A, B]; None
        /// is never listed.
        /// </summary>
        private static List<KnownOverlayCoexistenceApps> ConverCoexistence(KnownOverlayCoexistenceApps apps)
        {
            List<KnownOverlayCoexistenceApps> coexistenceApps = new List<KnownOverlayCoexistenceApps>();

            foreach (KnownOverlayCoexistenceApps app in Enum.GetValues(typeof(KnownOverlayCoexistenceApps)))
            {
                if (app != KnownOverlayCoexistenceApps.None && (apps & app) != 0)
                {
                    coexistenceApps.Add(app);
                }
            }

            return coexistenceApps;
        }


    }

}
