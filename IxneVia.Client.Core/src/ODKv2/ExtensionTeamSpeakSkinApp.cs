/*
 * Launching applies this extension's UID and disk path as the current TeamSpeak skin parameters,
 * then runs the base launch; the extension always reports itself as neither running nor visible,
 * and closing it does nothing.
 */
using Ixnevia.Extensions;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.Skins;

namespace IxneVia.Client.Core.ODKv2
{
    public class ExtensionTeamSpeakSkinApp: Extension
    {
        public ExtensionTeamSpeakSkinApp(IExtensionsService service, ExtensionData i_ExtensionData)
            : base(service, i_ExtensionData)
        { }

        protected override void DoLaunch(object i_Parameter, bool silent = true)
        {
            // Skin parameters are set before the base launch runs.
            LoginSession.Instance.TeamSpeakSkinManager.SetCurrentSkinParameters(new TeamSpeakSkinParameters(ExtensionData.UID, ExtensionData.PathOnDisk), true);
            base.DoLaunch(i_Parameter);
        }

        public override bool IsRunning
        {
            // Stays false even after a launch.
            get { return false; }
        }

        internal override bool IsVisible
        {
            get { return false; }
        }

        public override void Close()
        {
        }
    }
}
