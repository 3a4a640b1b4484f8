/*
 * A screenshot media element backed by an image file path, whose thumbnail URI is the file itself.
 * Bitmap, ImageSource, Thumbnail and JpegRawData are all rebuilt from disk on each read, with
 * nothing cached, and each returns null when the file does not exist.
 */
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Media;

namespace IxneVia.Client.BL.ObjectModel
{
    public class SCapture : MediaElementAdapterBase
    {
        public SCapture(string i_FileUri)
        {
            FileUri = i_FileUri;
        }

        public SCapture(string i_FileUri, int i_Width, int i_Height) : this(i_FileUri)
        {
            Width = i_Width;
            Height = i_Height;
        }

        public override string ThumbnailUri
        {
            get
            {
                return FileUri;
            }
        }

	    public override ImageSource Thumbnail
	    {
		    get 
		    {
			    return ImageSource; 
	    	}
	    }

        /// <summary>
        /// Each read returns a new Bitmap that the caller owns and must dispose. A Bitmap built
        /// from a path keeps that file open until disposal.
        /// </summary>
        public Bitmap Bitmap
        {
            get
            {
                if (!String.IsNullOrEmpty(this.FileUri) && File.Exists(this.FileUri))
                {
                    return new Bitmap(this.FileUri);
                }
                else
                {
                    return null;
                }
            }
        }

        public byte[] JpegRawData
        {
            get 
            {
                if (File.Exists(this.FileUri))
                {
                    // Reads the file again through ImageSource, which repeats the existence check
                    // before loading.
                    return ImageHelper.CreateJpeg(this.ImageSource, 90, "");
                }
                else
                {
                    return null;
                }
            }
        }

        public ImageSource ImageSource
        {
            get
            {
					ImageSource imageSource;
                if (File.Exists(this.FileUri))
                {
                    // The temporary Bitmap is disposed right after conversion; only the returned
                    // ImageSource outlives it.
                    using (Bitmap bitmap = this.Bitmap)
                    {
                        imageSource =  ImageHelper.ConvertToImageSource(bitmap);
                    }
                }
                else
                {
                    return null;
                }
					return imageSource;
            }
        }

        public Action<bool,string> ResultCallback { get; set; }
    }
}
