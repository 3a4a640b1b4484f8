/*
 * Lists the actions a promotion message can trigger; NavigateToGamesCategoryInAppstore carries the
 * Obsolete attribute.
 */
using System;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Utils;

namespace IxneVia.Client.BL.Managers
{
    public enum ePromotionsMessageActionKind
    {
        InstallApp,
        BrowseToUrl,
        [Obsolete]
        NavigateToGamesCategoryInAppstore,
        GoToAppstore
    }
}
