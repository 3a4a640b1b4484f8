/*
 * Describes the origin of an install request through an optional installation source, a deprecated
 * store origin, and the requesting UID that replaces it.
 */
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using System;

namespace IxneVia.Client.BL.ODKv2.Managers.DataManager
{
    public class InstallPackageData
    {
        public AppInstallationSource? Source { get; set; }

        [Obsolete("This property is deprecated. Should be replaced by RequestingUID.")]
        public ODKv2API.InstallOriginData StoreOrigin { get; set; }
        public string RequestingUID { get; set; }
    }
}
