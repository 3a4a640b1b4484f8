/*
 * Holds one loaded skin: its SkinElements in load order and a free-form ExtraData map, both
 * created empty.
 */
using System.Collections.Generic;

namespace IxneVia.Client.BL.Skins.Framework
{
    public class Skin
    {
        public List<SkinElement> SkinElements;
        public Dictionary<string, object> ExtraData;

        public Skin()
        {
            SkinElements = new List<SkinElement>();
            ExtraData = new Dictionary<string, object>();
        }
    }
}
