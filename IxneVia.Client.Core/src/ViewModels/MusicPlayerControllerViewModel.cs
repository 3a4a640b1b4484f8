using System;
using IxneVia.Client.BL.Managers;
using System.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// One music player choice for display; equality and hash depend only on Type.
    /// </summary>
    public class MusicPlayerControllerViewModel
    {
        public MusicPlayerControllerViewModel()
        {
        }

        public eMusicPlayerServiceType Type { get; set; }
        public string Name { get; set; }
        public Style IconStyle { get; set; }
        public int StackPlace { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public override int GetHashCode()
        {
            // Equal items share a Type, so the hash matches Equals.
            return (int)Type;
        }

        public override bool Equals(object obj)
        {
            // Any other object that is not null or UnsetValue is equal only when it is
            // a MusicPlayerControllerViewModel with the same Type.
            return (obj != null && obj != DependencyProperty.UnsetValue && obj is Client.Core.ViewModels.MusicPlayerControllerViewModel && ((Client.Core.ViewModels.MusicPlayerControllerViewModel)obj).Type == Type) ? true : false;
        }
    }
}
