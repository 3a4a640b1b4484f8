/*
 * An avatar can be loaded from a Bitmap, an Image or a Stream and is exposed as a WPF ImageSource;
 * a holder exposes a single avatar.
 */
using System.Drawing;
using System.IO;
using IxneVia.BL.Interfaces.ObjectModel;
using System.Windows.Media;

namespace IxneVia.BL.Interfaces.ObjectModel
{
    public interface IAvatar
    {
        void LoadFromBitmap(Bitmap i_Bitmap);
        void LoadFromImage(System.Drawing.Image i_Image);
        void LoadFromStream(Stream i_Stream);
        ImageSource BitmapImage { get;}
    }

    public interface IAvatarHolder
    {
        IAvatar Avatar { get; }
    }
}
