/*
 * Where a skin lives on disk, and which components LoadSkin loads.
 */
using System.Windows;
using IxneVia.Client.BL.Skins.Framework;

namespace IxneVia.Client.BL.Skins
{
    public class SkinParameters
    {
        public string PathOnDisk;
        public SkinComponentsEnum[] Components;
    }
}
