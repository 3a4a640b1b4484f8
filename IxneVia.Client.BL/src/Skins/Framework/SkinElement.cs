/*
 * A named group of skin properties. The params array is copied into a new list.
 * PlaceholderSkinElement differs only by overriding IsPlaceholder to true; it is the kind
 * SkinLoader builds for placeholder skins.
 */
using System.Collections.Generic;

namespace IxneVia.Client.BL.Skins.Framework
{
    public class SkinElement
    {
        public string Name { get; set; }
        public List<SkinProperty> SkinProperties;
        public virtual bool IsPlaceholder { get { return false; } }

        public SkinElement(string i_Name, params SkinProperty[] i_SkinProperties)
        {
            Name = i_Name;
            SkinProperties = new List<SkinProperty>(i_SkinProperties);
        }
    }
    
    public class PlaceholderSkinElement : SkinElement
    {
        public override bool IsPlaceholder { get { return true; } }

        public PlaceholderSkinElement(string i_Name, params SkinProperty[] i_SkinProperties) : base(i_Name, i_SkinProperties)
        {
        }
    }
}
