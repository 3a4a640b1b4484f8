/*
 * Holds the folder a skin is loaded from, which is fixed at construction, and its component list,
 * which subclasses set.
 */
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using System.Collections.Generic;

namespace IxneVia.Client.BL.Skins.Framework
{
    public class SkinParameters
    {
        public string PathOnDisk { get; private set; }
        public List<SkinComponentsEnum> Components { get; protected set; }

        public SkinParameters(string i_PathOnDisk)
        {
            PathOnDisk = i_PathOnDisk;
        }
    }
}
