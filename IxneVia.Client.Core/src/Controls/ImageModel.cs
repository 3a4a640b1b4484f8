/*
 * Holds an image path and its description as string dependency properties so both can take part in
 * WPF binding. The constructor writes both through the CLR wrappers, which read and write the
 * registered properties.
 */
namespace IxneVia.Client.Core.Controls
{
    using System;
    using System.Windows;

    /// <summary>
    /// Model holding an image path and its description
    /// </summary>
    public class ImageModel : DependencyObject
    {
        private static Type s_thisType = typeof(ImageModel);

        /// <summary>
        /// Both registrations pass no metadata, so the values default to null and no change
        /// callback runs.
        /// </summary>
        public static DependencyProperty ImagePathProperty = DependencyProperty.Register("ImagePath", typeof(string), s_thisType);
        public static DependencyProperty ImageDescriptionProperty = DependencyProperty.Register("ImageDescription", typeof(string), s_thisType);

        public ImageModel(string imagePath, string imageDescription)
        {
            ImagePath = imagePath;
            ImageDescription = imageDescription;
        }

        public string ImagePath
        {
            get { return (string)GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }
        public string ImageDescription
        {
            get { return (string)GetValue(ImageDescriptionProperty); }
            set { SetValue(ImageDescriptionProperty, value); }
        }
    }
}
