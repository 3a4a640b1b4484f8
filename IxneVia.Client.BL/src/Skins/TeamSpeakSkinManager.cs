/*
 * Skin manager for voice-chat skins. It stores the selected skin's UID in its own setting,
 * SelectedTeamSpeakSkinAppId, and then hands control to the base SkinManager. Unlike the overlay
 * manager, it does not listen for app removal or push the skin into an injected game. Each
 * parameters object it works with carries a single Other component.
 */
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Skins.Framework;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.CommonUtils.SharedFramework;
using System.Collections.Generic;

namespace IxneVia.Client.BL.Skins
{
    public class TeamSpeakSkinManager : SkinManager<TeamSpeakSkinParameters>
    {
        public TeamSpeakSkinManager(ISynchronizationContext i_SyncContext)
            : base(i_SyncContext)
        {
        }

        public override void SetCurrentSkinParameters(TeamSpeakSkinParameters i_SkinParameters, bool i_WasDirectlySetByUser = false)
        {
            // An empty string is saved when the selection is cleared, matching the overlay
            // manager.
            SettingsBL.StaticGeneral.SelectedTeamSpeakSkinAppId.Value = i_SkinParameters != null ? i_SkinParameters.Uid : "";
            // The setting value is assigned before the save is started, and both happen before the
            // base call. Listeners reacting to the change therefore already see the new UID.
            SettingsBL.StaticGeneral.SaveAsync();
            base.SetCurrentSkinParameters(i_SkinParameters, i_WasDirectlySetByUser);
        }

        protected override string SkinDescriptionXAMLPath
        {
            get
            {
                return "IxneVia.Client.BL.Skins.TeamSpeakSkinDescription.xaml";
            }
        }
    }

    public class TeamSpeakSkinParameters : SkinParameters
    {
        /// <summary>
        /// Set only by the constructor here. Derived classes can still change it.
        /// </summary>
        public string Uid { get; protected set; }

        public TeamSpeakSkinParameters(string i_Uid, string i_PathOnDisk) : base(i_PathOnDisk)
        {
            this.Uid = i_Uid;
            // Voice-chat skins always declare just the Other component.
            Components = new List<SkinComponentsEnum> { SkinComponentsEnum.Other };
        }
    }
}
