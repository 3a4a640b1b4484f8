using System;
using Ixnevia.ODK.Common.ODKv2API;
using IxneVia.BL.Interfaces.Framework.Settings;
using IxneVia.Client.BL.Framework.Settings;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>The capture settings that the apps' capture API listens to.</summary>
    public partial class SettingsManager
    {
        /// <summary>Raised when the folder that captures are saved to changes.</summary>
        public event Action<CaptureFolderChangedArgs> CaptureFolderChanged;

        /// <summary>The video and screenshot folders the user picks in the settings.</summary>
        private void followCaptureFolders()
        {
            followCaptureFolder(SettingsBL.StaticGeneral.Folders_VideoCapturesFolder);
            followCaptureFolder(SettingsBL.StaticGeneral.Folders_ScreenCapturesFolder);
        }

        private void followCaptureFolder(NotifiableSettingsProperty<string> i_Folder)
        {
            string folder = i_Folder.Value;
            i_Folder.PropertyChanged += (sender, e) =>
            {
                if (i_Folder.Value != folder)
                {
                    folder = i_Folder.Value;
                    CaptureFolderChanged?.Invoke(new CaptureFolderChangedArgs());
                }
            };
        }
    }
}
