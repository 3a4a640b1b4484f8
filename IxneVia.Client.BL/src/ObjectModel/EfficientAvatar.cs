/*
 * Holds an avatar image as a WPF ImageSource for binding, and raises a BitmapImage change
 * notification whenever it is reloaded. Every load path (bitmap, stream or image) ends in
 * LoadFromBitmap, which converts through GeneralUtils. The stream and image paths build a
 * temporary Bitmap and dispose it once conversion returns. The copy constructor shares the same
 * ImageSource reference instead of converting again.
 */
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL.Utils;

namespace IxneVia.Client.BL.ObjectModel
{
    public class EfficientAvatar : INotifyPropertyChanged, IAvatar
    {
        private ImageSource m_BitmapImage;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                // Each subscriber is called in turn from the invocation list, so an exception from
                // one handler skips the handlers after it.
                foreach (PropertyChangedEventHandler handler in PropertyChanged.GetInvocationList())
                {
                    handler(this, e);
                }
            }
        }

        public EfficientAvatar(EfficientAvatar i_ToClone)
        {
            m_BitmapImage = i_ToClone.m_BitmapImage;
        }

        public EfficientAvatar(Bitmap i_Bitmap)
        {
            LoadFromBitmap(i_Bitmap);
        }

        public EfficientAvatar(Stream i_Stream)
        {
            LoadFromStream(i_Stream);
        }
        
        public EfficientAvatar(Image i_Image)
        {
            LoadFromImage(i_Image);
        }

        public void LoadFromBitmap(Bitmap i_Bitmap)
        {
            m_BitmapImage = GeneralUtils.ConvertBitmapToImageSourceAndFreeze(i_Bitmap);
            OnPropertyChanged(new PropertyChangedEventArgs("BitmapImage"));
        }

        public void LoadFromStream(Stream i_Stream)
        {
            // The "as" cast yields null when the decoded image is not a Bitmap, and that null is
            // then passed on to LoadFromBitmap.
            using (Bitmap image = Image.FromStream(i_Stream) as Bitmap)    
            {
                LoadFromBitmap(image);              
            }
        }

        public void LoadFromImage(Image i_Image)
        {
            // new Bitmap(Image) copies any Image subclass into a Bitmap. Only that copy is
            // disposed here; i_Image stays with the caller.
            using (Bitmap image = new Bitmap(i_Image))    
            {
                LoadFromBitmap(image);  
            }
        }        

        public ImageSource BitmapImage
        {
            get { return m_BitmapImage; }
        }
    }
}
