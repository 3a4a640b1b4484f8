using System;
using IxneVia.BL.Interfaces.Service;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.BL.Interfaces.SharedClasses
{
    public class OwDefaultSkinAppData
    {
        static readonly string k_defaultSkinAppName = "Default";
        static readonly string k_defaultSkinAppAuthor = "Ixnevia";

        /// <summary>
        /// Static initializers run in text order, so this must stay below the two name fields;
        /// placed above them, it would read null author and name and compute the UID from nulls.
        /// </summary>
        public static readonly LocalSkinData DefaultSkinApp = new LocalSkinData()
        {
            AppType = AppType.Skin,
            Author = k_defaultSkinAppAuthor,
            Components = new SkinComponents()
            {
                HasColors = true,
                HasCursors = true,
                HasDock = true,
                HasFps = true,
                HasSounds = true,
                HasWindows = true
            },
            InstallState = eInstallState.Installed,
            Name = k_defaultSkinAppName,
            Version = new Version("1.0.0.0"),
            IsUnpacked = false,
            UID = Utils.CalculatePackageId(k_defaultSkinAppAuthor, k_defaultSkinAppName)
        };

    }
}
