using System;
using Ixnevia.ODK.Common.ODKv2API;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>The capture settings that the apps' capture API listens to.</summary>
    public partial class SettingsManager
    {
        /// <summary>Raised when the folder that captures are saved to changes.</summary>
        public event Action<CaptureFolderChangedArgs> CaptureFolderChanged;
    }
}
