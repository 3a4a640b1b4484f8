using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.Framework
{
    public static class ImageHelper
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public static Bitmap FetchImageFromURL(string i_URL)
        {
            Bitmap ret = null;

            byte[] imageBytes = DownloadData(i_URL);

            using (var ms = new MemoryStream(imageBytes))
            {
                if (ms.Length > 0)
                {
                    try
                    {
                        using (var img = Image.FromStream(ms) as Bitmap)
                        {
                            ret = new Bitmap(img);
                        }
                    }
                    catch
                    {
                        s_Logger.LogVerbose("Unable to fetch image from url: " + i_URL);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Suck the contents of i_Stream into a memory stream
        /// </summary>
        /// <param name="i_Stream">the stream to read from, will read to end</param>
        /// <returns>Stream with the data</returns>
        static MemoryStream readStreamIntoMemory(Stream i_Stream)
        {
            var buffer = new byte[8192];
            var ms = new MemoryStream();

            while (true)
            {
                int bytesRead = i_Stream.Read(buffer, 0, buffer.Length);
                if (bytesRead == 0)
                    break;
                ms.Write(buffer, 0, bytesRead);
            }

            return ms;
        }

        /// <summary>
        /// Loads an image file wholly into memory, so the file is not kept open; null when it
        /// cannot be read.
        /// </summary>
        public static ImageSource LoadImage(string i_Path)
        {
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(i_Path);
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception e)
            {
                s_Logger.LogVerbose("Unable to load image " + i_Path + ": " + e.Message);
                return null;
            }
        }

        public static byte[] DownloadData(string i_Url)
        {
            var content = new byte[] {};

            if (!i_Url.StartsWith("http://") && !i_Url.StartsWith("https://") && !i_Url.StartsWith("ftp://"))
            {
                return content;
            }

            try
            {
                var request = WebRequest.Create(i_Url);

                if (request is HttpWebRequest)
                {
                    var httpRequest = (HttpWebRequest)request;
                    httpRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    httpRequest.UserAgent = "Ixnevia";
                    httpRequest.Timeout = 10000;

                }

                using (WebResponse response = request.GetResponse())
                {
                    using (Stream data = response.GetResponseStream())
                    using (var ms = readStreamIntoMemory(data))
                    {
                        content = ms.ToArray();
                        data.Close();
                        ms.Close();
                    }
                }
            }
            // Download personal picture fails if users use teams / fan club as their personal logo
            catch(WebException twe)
            {
                var response = twe.Response as HttpWebResponse;
                if (twe.Status == WebExceptionStatus.ProtocolError &&
                    response != null && response.StatusCode == HttpStatusCode.NotFound)
                {
                    s_Logger.LogInfo("Resource not found: {0}", i_Url);
                }
                else
                {
                    s_Logger.HandleCatch(twe, "URL:"+i_Url, false);
                }
            }
            catch (Exception e)
            {
                s_Logger.HandleCatch(e, "URL:" + i_Url, false);
            }

            return content;
        }

        public static ImageSource ConvertToImageSource(Image i_BmpSource)
        {
            var bitmapImage = new BitmapImage();

            using (var stream = new MemoryStream())
            {
                // Save to a memory stream...
                i_BmpSource.Save(stream, ImageFormat.Png);

                // Rewind the stream
                stream.Seek(0, System.IO.SeekOrigin.Begin);

                // Tell the WPF BitmapImage to use this stream
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.StreamSource = null;

                bitmapImage.Freeze();
            }

            return bitmapImage;
        }

        /// <summary>
        /// Takes a BitmapImage/ImageSource and make a JPEG stream out of it (on memory, not uri)
        /// </summary>
        /// <param name="i_Bitmap">BitmapSource of the image we are trying to open</param>
        /// <param name="i_QualityLevel">The quality of the image (90 means 90%)</param>
        /// <param name="i_Title">Title of the image (i.e screenshot.jpg)</param>
        /// <returns>A byte arrays that representing the output image</returns>
        public static byte[] CreateJpeg(ImageSource i_Bitmap, int i_QualityLevel = 90, string i_Title = "")
        {
            var encoder = new JpegBitmapEncoder {QualityLevel = i_QualityLevel};

            encoder.Frames.Add(BitmapFrame.Create(i_Bitmap as BitmapSource));

            byte[] imageArray;

            using (var outputMemoryStream = new MemoryStream())
            {
                encoder.Save(outputMemoryStream);
                imageArray = outputMemoryStream.ToArray();
            }

            return imageArray;
        }

        /// <summary>
        /// This function takes a image and a width parameter and returns a new resized image
        /// </summary>
        /// <param name="i_ImgToResize">The original image</param>
        /// <param name="i_NewWidth">The width of the new image</param>
        /// <returns>Resized image</returns>
        public static Image ResizeImage(Image i_ImgToResize, int i_NewWidth)
        {
            int sourceWidth = i_ImgToResize.Width;
            int sourceHeight = i_ImgToResize.Height;
            float nPercent = i_NewWidth / (float)sourceWidth;
            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);
            var bitmap = new Bitmap(destWidth, destHeight);
            using (var grahPhoto = Graphics.FromImage(bitmap))
            {
                grahPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                grahPhoto.DrawImage(i_ImgToResize, 0, 0, destWidth, destHeight);
            }

            return bitmap;
        }

        /// <summary>
        /// Takes an image and converts it to grayscale
        /// </summary>
        /// <param name="image">The image we need to convert</param>
        /// <returns>The grayscale image</returns>
        public static Bitmap ConvertToGrayscale(Image image)
        {
            //Create a bitmap the same size as the image
            var grayscaleImage = new Bitmap(image.Width, image.Height, image.PixelFormat);
            // create an object that will hold the original attributes of our image
            var attributes = new ImageAttributes();
            /*
             * create a new color matrix to convert the color image to grayscale
             * 
             * This matrix operates on pixels in the form (R, G, B, A, 1) where
             * R,G,B are the red, green, and blue values of the pixel and A is its alpha (transparency) value.
             * This matrix will leave the alpha value unchanged and set new red, green, and blue values
             * based on the luminance of the original pixel.
             * */
            var colorMatrix = new ColorMatrix(new[] {
                new[]{.299f, .299f, .299f, 0, 0},
                new[]{.587f, .587f, .587f, 0, 0},
                new[]{.114f, .114f, .114f, 0, 0},
                new float[]{0, 0, 0, 1, 0},
                new float[]{0, 0, 0, 0, 1}
            });
            // set the colorMatrix attribute to our attributes
            attributes.SetColorMatrix(colorMatrix);
            using (var grphCustomizeImg = Graphics.FromImage(grayscaleImage))
            {
                // actually draw the color customized image because we are using attributes set with the gray scale matrix, 
                // the resulting image will be grayscale
                grphCustomizeImg.DrawImage(image, new Rectangle(0, 0, grayscaleImage.Width, grayscaleImage.Height), 0, 0, grayscaleImage.Width, grayscaleImage.Height, GraphicsUnit.Pixel, attributes);
            }
            return new Bitmap(grayscaleImage);

        }
    }
}
