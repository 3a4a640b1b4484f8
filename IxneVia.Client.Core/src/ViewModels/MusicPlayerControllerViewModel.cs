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
            // Equal only to another MusicPlayerControllerViewModel with the same Type; null,
            // UnsetValue and any other object are not.
            return obj is MusicPlayerControllerViewModel other && other.Type == Type;
        }
    }
}
